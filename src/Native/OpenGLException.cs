using System;
using System.Runtime.Serialization;
using System.Text;

namespace ZalmeFen.Controls.ControlCanvas.Native
{
    /// <summary>
    /// The OpenGL exception class.
    /// </summary>
    [Serializable]
    public class OpenGLException : SystemException
    {
        /// <summary>
        /// This holds the raw code passed to the numeric constructor or restored from
        /// serialization. It is zero when another constructor was used.
        /// </summary>
        private uint openGLErrorNo;

        /// <summary>
        /// Gets/sets the OpenGL error number for an OpenGLException object.
        /// </summary>
        [CLSCompliant(false)]
        public uint OpenGLErrorNumber
        {
            get
            {
                return openGLErrorNo;
            }
            set
            {
                openGLErrorNo = value;
            }
        }

        /// <summary>
        /// Generates an OpenGLException with its properties set to default values.
        /// </summary>
        public OpenGLException()
        {
        }

        /// <summary>
        /// Generates an OpenGLException with its message set to message.
        /// </summary>
        /// <param name="message">The OpenGLException message.</param>
        public OpenGLException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Generates an OpenGLException with the specified index exception and innerException.
        /// </summary>
        /// <param name="message">The OpenGLException message.</param>
        /// <param name="innerException">The Exception class object for an inner exception.</param>
        public OpenGLException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Generates an OpenGLException.
        /// </summary>
        /// <param name="openGLErrorNo">The OpenGL error number.</param>
        [CLSCompliant(false)]
        public OpenGLException(uint openGLErrorNo)
            : base(GetOpenGlError(openGLErrorNo))
        {
            // The message is built from the code in the base call, and the raw code is kept here
            // so callers can switch on the number rather than parse text.
            this.openGLErrorNo = openGLErrorNo;
        }

        #region Helper Functions
        /// <summary>
        /// Gets the OpenGL error correxponding to the provided error number.
        /// </summary>
        /// <param name="openGLErrorNo">The OpenGL error number.</param>
        /// <returns>
        /// A string containging a discription about the OpenGL error.
        /// </returns>
        private static unsafe string GetOpenGlError(uint openGLErrorNo)
        {
            // gluErrorString returns a pointer to a null-terminated byte string, so the loop walks
            // it until the terminating zero.
            byte* message = OglNativeMethods.gluErrorString(openGLErrorNo);
            StringBuilder strBuilder = new StringBuilder();
            for (int i = 0; message[i] != '\0'; i++)
            {
                // Each byte is widened to a char on its own, so only single-byte characters come
                // out as written; no multi-byte decoding is done.
                strBuilder.Append((char)message[i]);
            }
            return strBuilder.ToString();
        }

        /// <summary>
        /// Asserts an error in the OpenGL if rendering context is active.
        /// </summary>
        public static void Assert()
        {
            // glGetError is only queried when this thread has a current rendering context. Without
            // one, Assert returns quietly and never throws.
            if (OglNativeMethods.wglGetCurrentContext() != IntPtr.Zero)
            {
                uint errornumber = OglNativeMethods.glGetError();
                // Only the first pending error is read and turned into an exception. Any further
                // queued errors stay queued for a later call.
                if (errornumber != OglNativeMethods.GL_NO_ERROR)
                {
                    throw new OpenGLException(errornumber);
                }
            }
        }
        #endregion

        #region ISerializable Support
        /// <summary>
        /// Gets the SerializationInfo with information about the exception.
        /// </summary>
        /// <param name="info">The SerializationInfo that holds the serialized object data about the exception being thrown.</param>
        /// <param name="context">The StreamingContext that contains contextual information about the source or destination.</param>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Base data must be written first. The key below must match the one read in the
            // serialization constructor, or deserialization throws.
            base.GetObjectData(info, context);
            // save own data
            info.AddValue("openGLErrorNo", openGLErrorNo);
        }

        /// <summary>
        /// Generates an OpenGLException of SerializationInfo with the
        /// specified index exception and innerException.
        /// </summary>
        /// <param name="info">The object that holds the serialized object data about the exception being thrown.</param>
        /// <param name="context">The contextual information about the source or destination.</param>
        protected OpenGLException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            // read own data
            openGLErrorNo = info.GetUInt32("openGLErrorNo");
        }
        #endregion
    }
}
