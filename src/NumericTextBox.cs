/*
 * Turns a Windows Forms text box into a number-only editor. It filters keystrokes, pastes and
 * context-menu edits as they happen, and checks the whole value against integer, sign, zero and
 * range rules. Each key press goes through ValidateTextBoxOnKeyPress, which refuses characters
 * that could not lead to a number; each text change then recomputes currentErrorType and shows it
 * through an ErrorProvider, either at once or after a timer delay. The valueEnteringStarted flag
 * marks an edit session: the first accepted edit raises ValueEnteringStarted, and Enter, Tab,
 * Escape, leaving or PerformValueEnteringFinish end it, raising ValueEnteringFinished
 * (cancellable) or ValueEnteringCanceled. Empty text can show a painted watermark, and the enabled
 * state, colors and font are tracked so custom colors come back after disabling.
 */
using Gsi.Framework.Native;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

namespace ZalmeFen.Controls.ControlCanvas
{
    /// <summary>
    /// In the designer, AllowIntegersOnly is the default property, and the control appears in the
    /// toolbox with the named embedded icon.
    /// </summary>
    [DefaultProperty("AllowIntegersOnly"), ToolboxBitmap(typeof(NumericTextBox), "Numeric TextBox.ico"), ToolboxItem(true)]
    public class NumericTextBox : TextBox
    {
        /// <summary>
        /// Result codes from validation. SetErrorMessage picks a message for each non-None value.
        /// WithingRange is the code set when WithingRange returns false, so it marks a value
        /// outside the range.
        /// </summary>
        private enum ErrorType
        {
            None = 0,
            Negative = 1,
            Zero = 2,
            Integer = 3,
            Decimal = 4,
            Empty = 5,
            WithingRange = 6,
        }
        /// <summary>
        /// Range bounds read by WithingRange and by the range message. The constructor starts them
        /// at float.MinValue and float.MaxValue, so any number that parses passes until a caller
        /// narrows them.
        /// </summary>
        private float maximumAllowed;
        private float minimumAllowed;
        /// <summary>
        /// True from the first accepted edit until the session ends. It makes ValueEnteringStarted
        /// fire once per session and decides whether the Undo menu item is enabled.
        /// </summary>
        private bool valueEnteringStarted;
        private bool integersOnly;
        private bool negativeNotAllowed;
        private bool zeroNotAllowed;
        private System.ComponentModel.IContainer components;
        private ErrorProvider errorProvider;
        /// <summary>
        /// Numeric format string used by TextBoxValue when writing the value and by the bound
        /// setters when rounding. The constructor sets "f5".
        /// </summary>
        private string textFormat;
        /// <summary>
        /// Control that receives focus after a committed value. It is used only when set.
        /// </summary>
        private Control controlToFocusOnLeave;
        /// <summary>
        /// Set by ShowError so that SetErrorMessage leaves a caller's message in place. A text
        /// change, ClearError and the commit paths reset it.
        /// </summary>
        private bool setErrorMessageExternally;
        /// <summary>
        /// Delays showing the error after a text change. Its Tick shows currentErrorType once and
        /// then stops the timer.
        /// </summary>
        private Timer tmrErrorShow;
        private bool showErrorMessageAtTextChange;
        private int errorMessageShowingDelay;
        /// <summary>
        /// Last result of CheckFinalTextBoxValueIsValidAndSetCurrentErrorType. The TextChanged
        /// handler, the timer tick and the key handlers share it, so an error can be computed at
        /// one point and shown later.
        /// </summary>
        private ErrorType currentErrorType;
        private bool allowEmptyText;
        /// <summary>
        /// True while the watermark stands in for the text. It differs from showWatermarkText,
        /// which only permits the watermark.
        /// </summary>
        private bool waterMarkTextEnabled;
        /// <summary>
        /// Copy of the font, taken at construction and on every FontChanged. It is used to rebuild
        /// Font when the watermark is turned off.
        /// </summary>
        private Font defaultFont;
        private string watermarkText;
        private bool showWatermarkText;
        private bool showScientificNotations;

        /// <summary>
        /// Whether a value equal to a bound counts as inside the range. The constructor sets both
        /// to true.
        /// </summary>
        private bool allowEqualToMinimumLimit;
        private bool allowEqualToMaximumLimit;

        private ToolTip tooltip;
        /// <summary>
        /// When true, IsInputKey treats a plain Tab as a validation point: focus leaves only if the
        /// value is valid and no ValueEnteringFinished handler cancels.
        /// </summary>
        private bool useDefaultTabOrder;

        /// <summary>
        /// The colors for the enabled state, recorded whenever BackColor or ForeColor is set from
        /// outside. A fixed gray replaces them while the control is disabled.
        /// </summary>
        private Color defaultBackColor;
        private Color defaultForeColor;
        /// <summary>
        /// Set around the forced color assignments. The color-changed events those assignments
        /// raise then do not record the disabled gray as the user's color.
        /// </summary>
        private bool suspendUIEvent;

        /// <summary>
        /// Setting the format reformats the current text at once if it parses. For example, "2.5"
        /// becomes "2.50" under "f2" in a culture that uses a dot.
        /// </summary>
        [Category("Numeric Formating")]
        public string TextFormat
        {
            get
            {
                return textFormat;
            }
            set
            {
                textFormat = value;
                float textBoxValue;
                if (float.TryParse(Text, out textBoxValue))
                    Text = textBoxValue.ToString(textFormat, CultureInfo.CurrentCulture);
            }
        }


        /// <summary>
        /// Passes straight through to BackColor. Setting it therefore also runs the
        /// BackColorChanged handler and becomes the remembered enabled color.
        /// </summary>
        [Category("Numeric Formating")]
        public Color TextBoxBackgroundColor
        {
            get
            {
                return BackColor;
            }
            set
            {
                BackColor = value;
            }
        }

        /// <summary>
        /// The setter formats the value with TextFormat and parses it back in the current culture,
        /// so it is rounded: under the default "f5", 1.234567 is stored as 1.23457. The rounding
        /// uses whatever TextFormat holds at that moment, so assign the format before the bounds.
        /// </summary>
        [Category("Numeric Formating")]
        public float MaximumAllowed
        {
            get
            {
                return maximumAllowed;
            }
            set
            {
                maximumAllowed = float.Parse(value.ToString(textFormat, CultureInfo.CurrentCulture), CultureInfo.CurrentCulture);
            }
        }

        /// <summary>
        /// Rounded through TextFormat like MaximumAllowed, so a minimum of 0.000001 set under "f5"
        /// is stored as 0.
        /// </summary>
        [Category("Numeric Formating")]
        public float MinimumAllowed
        {
            get
            {
                return minimumAllowed;
            }
            set
            {
                minimumAllowed = float.Parse(value.ToString(textFormat, CultureInfo.CurrentCulture), CultureInfo.CurrentCulture);
            }
        }

        /// <summary>
        /// Switches every check between int.TryParse and float.TryParse. With it on, "2.5" fails
        /// with ErrorType.Integer, and typing the decimal separator is refused because the
        /// resulting text no longer parses as an int.
        /// </summary>
        [Category("Numeric Formating")]
        public bool AllowIntegersOnly
        {
            get
            {
                return integersOnly;
            }
            set
            {
                integersOnly = value;
            }
        }

        /// <summary>
        /// When set, the minus key and clipboard text containing '-' are refused, and a parsed
        /// negative value reports ErrorType.Negative.
        /// </summary>
        [Category("Numeric Formating")]
        public bool NegativeNotAllowed
        {
            get
            {
                return negativeNotAllowed;
            }
            set
            {
                negativeNotAllowed = value;
            }
        }

        /// <summary>
        /// Checked only in the final validation, so "0" can be typed and then reports
        /// ErrorType.Zero. It also stops a zero bound from being called reachable in the range
        /// message, and it picks how small numbers are written when the exponent is removed.
        /// </summary>
        [Category("Numeric Formating")]
        public bool ZeroNotAllowed
        {
            get
            {
                return zeroNotAllowed;
            }
            set
            {
                zeroNotAllowed = value;
            }
        }
        /// <summary>
        /// When false and TextFormat starts with a lowercase 'g', values written through
        /// TextBoxValue are expanded from exponent form into plain digits.
        /// </summary>
        [Category("Numeric Formating")]
        public bool ShowScientificNotations
        {
            get
            {
                return showScientificNotations;
            }
            set
            {
                showScientificNotations = value;
            }
        }

        [Category("Numeric Formating")]
        public float TextBoxValue
        {
            // Returns 0 when the text does not parse, so an empty box reads the same as one
            // holding "0".
            get
            {
                float textBoxValue;
                if (float.TryParse(Text, out textBoxValue))
                    return textBoxValue;
                else
                    return 0;
            }
            // Turns the watermark off first so the new text shows normally. In integer mode the
            // cast truncates toward zero, so 3.9 becomes "3" and -3.9 becomes "-3". The text is
            // replaced, fully selected when focused, and the error cleared only when the new
            // string differs from the current one.
            set
            {
                EnableWaterMark(false);
                string stringvalue = string.Empty;
                if (!integersOnly)
                    stringvalue = FindStringValueOfNumeber(value);
                else
                    stringvalue = ((int)value).ToString(CultureInfo.CurrentCulture);
                if (Text != stringvalue)
                {
                    Text = stringvalue;
                    Refresh();
                    if (Focused)
                    {
                        SelectWholeTextWhileMovingToStartOfTheText();
                    }
                    ClearErrorMessage();
                }
            }
        }

        /// <summary>
        /// When true, every text change shows the current error, either at once or after
        /// ErrorMessageShowingDelay. When false, no error appears until a key handler, OnLeave or
        /// an explicit validation call sets one.
        /// </summary>
        public bool ShowErrorMessageAtTextChange
        {
            get
            {
                return showErrorMessageAtTextChange;
            }
            set
            {
                showErrorMessageAtTextChange = value;
            }
        }

        /// <summary>
        /// Delay in milliseconds before the timer shows the error. A value of 0 shows it
        /// synchronously in the TextChanged handler. The constructor sets 1000.
        /// </summary>
        public int ErrorMessageShowingDelay
        {
            get
            {
                return errorMessageShowingDelay;
            }
            set
            {
                errorMessageShowingDelay = value;
            }
        }

        /// <summary>
        /// Behaves like IsValueValidAndSetError: it validates, stores the error type and shows or
        /// clears the message.
        /// </summary>
        [Category("Numeric Formating")]
        [Obsolete("Use 'IsValueValidAndSetError' Method instead")]
        public bool ValueIsValidAndSetError
        {
            get
            {
                bool result = CheckFinalTextBoxValueIsValidAndSetCurrentErrorType(Text);
                SetErrorMessage(currentErrorType);
                return result;
            }
        }

        /// <summary>
        /// Clears any shown error and validates without touching currentErrorType. On this path
        /// empty text counts as invalid even when AllowEmptyText is true.
        /// </summary>
        [Category("Numeric Formating")]
        public bool ValueIsValid
        {
            get
            {
                ClearErrorMessage();
                return CheckFinalTextBoxValueIsValid(Text);
            }
        }

        public bool AllowEmptyText
        {
            get
            {
                return allowEmptyText;
            }
            set
            {
                allowEmptyText = value;
            }
        }

        /// <summary>
        /// Write-only. After a committed value, focus moves to this control if one is set.
        /// </summary>
        public Control ControlToFocusOnLeave
        {
            set
            {
                controlToFocusOnLeave = value;
            }
        }

        /// <summary>
        /// Gets the number decimal separator.
        /// </summary>
        /// <value>
        /// The number decimal separator.
        /// </value>
        private static char NumberDecimalSeparator
        {
            // Uses only the first character of the culture's separator string, so every key press
            // is compared against a single char.
            get
            {
                return CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator.ToCharArray()[0];
            }
        }

        /// <summary>
        /// Read directly by WithingRange. The range message uses CanEqualMinimumLimit instead,
        /// which also rules out a zero bound when zeros are forbidden.
        /// </summary>
        public bool AllowEqualToMinimumLimit
        {
            get
            {
                return allowEqualToMinimumLimit;
            }
            set
            {
                allowEqualToMinimumLimit = value;
            }
        }

        public bool AllowEqualToMaximumLimit
        {
            get
            {
                return allowEqualToMaximumLimit;
            }
            set
            {
                allowEqualToMaximumLimit = value;
            }
        }

        /// <summary>
        /// Stored in the control's own ToolTip, which the constructor creates, keyed by this
        /// control.
        /// </summary>
        public string Tooltip
        {
            set
            {
                tooltip.SetToolTip(this, value);
            }
            get
            {
                return tooltip.GetToolTip(this);
            }
        }

        public bool UseDefaultTabOrder
        {
            get
            {
                return useDefaultTabOrder;
            }
            set
            {
                useDefaultTabOrder = value;
            }
        }

        /// <summary>
        /// Defaults to true. The watermark appears only when empty text is accepted, that is, with
        /// AllowEmptyText set, and OnPaint draws it only while this is true.
        /// </summary>
        public bool ShowWatermarkText
        {
            get
            {
                return showWatermarkText;
            }
            set
            {
                showWatermarkText = value;
            }
        }

        public string WatermarkText
        {
            get
            {
                return watermarkText;
            }
            set
            {
                if (string.IsNullOrEmpty(watermarkText))
                {
                    watermarkText = value;
                }
                else
                {
                    watermarkText = string.Empty;
                }
            }
        }

        /// <summary>
        /// Caps the length at 15 characters; larger values are cut to 15. The constructor sets 8.
        /// </summary>
        public override int MaxLength
        {
            get
            {
                return base.MaxLength;
            }
            set
            {
                if (value > 15)
                {
                    base.MaxLength = 15;
                }
                else
                {
                    base.MaxLength = value;
                }
            }
        }

        /// <summary>
        /// Raised once per session, on the first accepted key press other than Tab, Enter or
        /// Escape, on the Delete key, or on a menu delete, cut or paste.
        /// </summary>
        public event EventHandler ValueEnteringStarted;

        /// <summary>
        /// Raised during an open session when a valid value is committed by Enter, Tab or
        /// PerformValueEnteringFinish. Setting Cancel keeps focus in this box.
        /// </summary>
        public event CancelEventHandler ValueEnteringFinished;

        /// <summary>
        /// Raised by Escape during a session, and by PerformValueEnteringFinish when the value is
        /// invalid.
        /// </summary>
        public event EventHandler ValueEnteringCanceled;

        #region Private Methods

        /// <summary>
        /// Non-empty text is valid only if it passes the type, sign and zero checks and then the
        /// range check. Empty text is always invalid here.
        /// </summary>
        private bool CheckFinalTextBoxValueIsValid(string textToValidate)
        {
            bool result = false;
            if (string.IsNullOrEmpty(textToValidate))
            {
                result = false;
            }
            else if (ValidateTextInFinalValidation(textToValidate) == ErrorType.None)
            {
                result = WithingRange(textToValidate);
            }
            return result;
        }

        /// <summary>
        /// Runs the same checks as CheckFinalTextBoxValueIsValid but records the failing stage in
        /// currentErrorType. Empty text counts as valid when allowed, and it turns the watermark
        /// on. The range is checked only after parsing succeeds, so "abc" reports Decimal, while
        /// "12" with bounds 1 to 10 parses and then reports WithingRange.
        /// </summary>
        private bool CheckFinalTextBoxValueIsValidAndSetCurrentErrorType(string textToValidate)
        {
            currentErrorType = ErrorType.None;
            bool result = false;
            if (string.IsNullOrEmpty(textToValidate))
            {
                if (allowEmptyText)
                {
                    result = true;
                    if (showWatermarkText)
                    {
                        EnableWaterMark(true);
                    }
                }
                else
                {
                    result = false;
                    currentErrorType = ErrorType.Empty;
                }
            }
            else
            {
                currentErrorType = ValidateTextInFinalValidation(textToValidate);
                if (currentErrorType == ErrorType.None)
                {
                    if (WithingRange(textToValidate))
                    {
                        result = true;
                        currentErrorType = ErrorType.None;
                    }
                    else
                    {
                        result = false;
                        currentErrorType = ErrorType.WithingRange;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Any edit drops an external message and the previous error, then recomputes validity. The
        /// new error is shown now, left to the timer, or not shown at all, depending on the two
        /// settings.
        /// </summary>
        private void NumericTextBox_TextChanged(object sender, EventArgs e)
        {
            setErrorMessageExternally = false;
            ClearErrorMessage();
            currentErrorType = ErrorType.None;
            if (showErrorMessageAtTextChange)
            {
                CheckFinalTextBoxValueIsValidAndSetCurrentErrorType(Text);
                if (ErrorMessageShowingDelay == 0)
                    SetErrorMessage(currentErrorType);
                else
                {
                    tmrErrorShow.Interval = ErrorMessageShowingDelay;
                    tmrErrorShow.Start();
                }
            }
            else
            {
                CheckFinalTextBoxValueIsValid(Text);
            }
        }

        /// <summary>
        /// Does nothing while a message set by ShowError is displayed. Otherwise it maps the error
        /// type to a localized message; None clears the provider.
        /// </summary>
        private void SetErrorMessage(ErrorType error)
        {
            if (setErrorMessageExternally)
                return;
            switch (error)
            {
                case ErrorType.None:
                    ClearErrorMessage();
                    break;
                case ErrorType.Decimal:
                    errorProvider.SetError(this, Properties.LocalizingResources.EnterDecimalValueMsg);
                    break;
                case ErrorType.Empty:
                    errorProvider.SetError(this, Properties.LocalizingResources.ValueCannotBeEmptyMsg);
                    break;
                case ErrorType.Integer:
                    errorProvider.SetError(this, Properties.LocalizingResources.EnterIntegerValueMsg);
                    break;
                case ErrorType.Negative:
                    errorProvider.SetError(this, Properties.LocalizingResources.NegativeValuesAreNotAllowedMsg);
                    break;
                case ErrorType.WithingRange:
                    // The digit-placeholder format prints nothing for zero and drops the leading
                    // zero of a fraction, so those cases are reformatted: 0 becomes "0", and 0.5
                    // becomes "0.5" instead of ".5".
                    string minimumValue = minimumAllowed.ToString("########.#######", CultureInfo.CurrentCulture);
                    string maximumValue = maximumAllowed.ToString("########.#######", CultureInfo.CurrentCulture);
                    if (minimumAllowed == 0)
                    {
                        minimumValue = minimumAllowed.ToString("0", CultureInfo.CurrentCulture);
                    }
                    else if ((minimumAllowed > 0 && minimumAllowed < 1) || (minimumAllowed < 0 && minimumAllowed > -1))
                    {
                        minimumValue = minimumAllowed.ToString("0.##########", CultureInfo.CurrentCulture);
                    }
                    if (maximumAllowed == 0)
                    {
                        maximumValue = maximumAllowed.ToString("0", CultureInfo.CurrentCulture);
                    }
                    else if ((maximumAllowed > 0 && maximumAllowed < 1) || (maximumAllowed < 0 && maximumAllowed > -1))
                    {
                        maximumValue = maximumAllowed.ToString("0.##########", CultureInfo.CurrentCulture);
                    }

                    string message = string.Empty;
                    // The four wordings match whether each bound is inclusive. For example, with
                    // minimum 0, ZeroNotAllowed set and equality to the minimum allowed,
                    // CanEqualMinimumLimit is false, so the message says "greater than" the
                    // minimum.
                    bool canEqualMaxLimit = CanEqualMaximumLimit();
                    bool canEqualMinLimit = CanEqualMinimumLimit();
                    if (canEqualMinLimit == false && canEqualMaxLimit == false)
                    {
                        message = string.Format(CultureInfo.CurrentCulture, Properties.LocalizingResources.ValueGreaterThanMinAndLessThanMax, minimumValue, maximumValue);
                    }
                    else if (canEqualMinLimit == false)
                    {
                        message = string.Format(CultureInfo.CurrentCulture, Properties.LocalizingResources.ValueGreaterThanMinAndLessThanEqualMax, minimumValue, maximumValue);
                    }
                    else if (canEqualMaxLimit)
                    {
                        message = string.Format(CultureInfo.CurrentCulture, Properties.LocalizingResources.ValueGreaterThanEqualMinAndLessThanEqualMax, minimumValue, maximumValue);
                    }
                    else
                    {
                        message = string.Format(CultureInfo.CurrentCulture, Properties.LocalizingResources.ValueGreaterThanEqualMinAndLessThanMax, minimumValue, maximumValue);
                    }

                    errorProvider.SetError(this, message);
                    break;
                case ErrorType.Zero:
                    errorProvider.SetError(this, Properties.LocalizingResources.ValueCannotBeZeroMsg);
                    break;
            }
        }

        /// <summary>
        /// A bound counts as reachable only when equality is allowed and the bound is not a zero
        /// that ZeroNotAllowed would reject anyway.
        /// </summary>
        private bool CanEqualMinimumLimit()
        {
            bool result = false;
            if (allowEqualToMinimumLimit)
            {
                result = !(minimumAllowed == 0 && zeroNotAllowed == true);
            }
            return result;
        }

        private bool CanEqualMaximumLimit()
        {
            bool result = false;
            if (allowEqualToMaximumLimit)
            {
                result = !(maximumAllowed == 0 && zeroNotAllowed == true);
            }
            return result;
        }

        /// <summary>
        /// Returning true keeps a key in the text box instead of letting the form use it for
        /// navigation. Alt combinations go to the base class unchanged.
        /// </summary>
        protected override bool IsInputKey(Keys keyData)
        {
            if ((keyData & Keys.Alt) == Keys.Alt)
            {
                return base.IsInputKey(keyData);
            }
            else
            {
                bool result;
                switch (keyData & Keys.KeyCode)
                {
                    // Paging and Home/End keys are claimed so the form does not consume them.
                    case Keys.PageUp:
                    case Keys.PageDown:
                    case Keys.End:
                    case Keys.Home:
                        return true;
                    case Keys.Tab:
                        // A Tab without Ctrl is claimed by default. With UseDefaultTabOrder, a
                        // plain Tab is decided below instead, while Shift+Tab keeps the default.
                        result = (keyData & Keys.Control) == 0;
                        // A plain Tab lets focus move on when the value is valid and either no
                        // session is open or the ValueEnteringFinished handlers do not cancel. An
                        // invalid value keeps the key, shows its error and leaves focus here.
                        if (UseDefaultTabOrder && keyData == Keys.Tab)
                        {
                            result = false;
                            if (CheckFinalTextBoxValueIsValidAndSetCurrentErrorType(Text))
                            {
                                result = true;
                                if (valueEnteringStarted && ValueEnteringFinished != null)
                                {
                                    CancelEventArgs cancelEvent = new CancelEventArgs();
                                    setErrorMessageExternally = false;
                                    ValueEnteringFinished(this, cancelEvent);
                                    if (cancelEvent.Cancel)
                                    {
                                        Focus();
                                    }
                                    else
                                    {
                                        valueEnteringStarted = false;
                                        result = false;
                                    }
                                }
                                else
                                {
                                    result = false;
                                }
                            }
                            else
                            {
                                result = true;
                                SetErrorMessage(currentErrorType);
                            }
                        }
                        return result;
                    // In a multiline box Escape goes to the form; otherwise the base class
                    // decides.
                    case Keys.Escape:
                        if (this.Multiline)
                            return false;
                        else
                            return base.IsInputKey(keyData);
                    default:
                        return base.IsInputKey(keyData);
                }
            }
        }

        /// <summary>
        /// Accepts anything char.IsNumber accepts, the minus sign, the culture's decimal separator,
        /// backspace, Tab, Enter, Escape and a few control characters. Everything else, including
        /// '+', is refused before any other check.
        /// </summary>
        private static bool IsValidateKeyPressed(char character)
        {
            bool isValidateKeyPressed = false;
            if (char.IsNumber(character))
                isValidateKeyPressed = true;
            if (character == '-' || character == NumberDecimalSeparator)
                isValidateKeyPressed = true;
            if (character == '\b' || character == '\t' || character == '\r')
                isValidateKeyPressed = true;
            if (character == '\u0016' || character == '\u0003' || character == (char)13 || character == '\u0018' || character == '\u001a' || character == (char)27)
            {
                isValidateKeyPressed = true;
            }
            return isValidateKeyPressed;
        }

        /// <summary>
        /// The key starts out marked handled, so a character is dropped unless a branch releases
        /// it. For sign, separator and paste, the code builds the text as it would look after
        /// replacing the selection and checks that candidate with CheckValueIsValid. Digits are
        /// released without a candidate check.
        /// </summary>
        private void ValidateTextBoxOnKeyPress(KeyPressEventArgs e)
        {
            string decimalText = string.Empty;
            e.Handled = true;
            if (!IsValidateKeyPressed(e.KeyChar))
            {
                return;
            }
            else if (e.KeyChar == '\u001a')
            {
                e.Handled = false;
            }
            else if (e.KeyChar == '\u0003')
            {
                e.Handled = false;
            }
            else if (e.KeyChar == '\u0018')
            {
                e.Handled = false;
            }
            else if (e.KeyChar == '\u0016')
            {
                string text = Clipboard.GetText();

                if (CanPastingProceed(text))
                {
                    // The candidate is the text before the selection, then the clipboard text,
                    // then the text after the selection. For example, "12.5" with "2" selected
                    // (start 1, length 1) and clipboard "34" gives "134.5".
                    decimalText = Text.Substring(0, SelectionStart) + text + Text.Substring(SelectionStart + SelectionLength, Text.Length - (SelectionStart + SelectionLength));
                    if (CheckValueIsValid(decimalText))
                    {
                        e.Handled = false;
                    }
                }
            }
            else if (e.KeyChar == '-')
            {
                // A minus is released only if the result is still a number or a partial one. With
                // text "5", "-5" (caret at 0) passes, but "5-" (caret at 1) does not parse and is
                // refused.
                if (!negativeNotAllowed)
                {
                    decimalText = Text.Substring(0, SelectionStart) + e.KeyChar + Text.Substring(SelectionStart + SelectionLength, Text.Length - (SelectionStart + SelectionLength));
                    if (CheckValueIsValid(decimalText))
                    {
                        e.Handled = false;
                    }
                }
            }
            else if (e.KeyChar == NumberDecimalSeparator)
            {
                // A second separator makes the candidate unparsable, so "1.5" followed by the
                // separator is refused.
                decimalText = Text.Substring(0, SelectionStart) + e.KeyChar + Text.Substring(SelectionStart + SelectionLength, Text.Length - (SelectionStart + SelectionLength));
                if (CheckValueIsValid(decimalText))
                {
                    e.Handled = false;
                }
            }
            else if (e.KeyChar == '\b')
            {
                // With no selection, backspace is released only when a character precedes the
                // caret. With a selection it is always released, since it removes that selection.
                if (SelectionLength == 0)
                {
                    if (SelectionStart > 0)
                    {
                        decimalText = Text.Substring(0, SelectionStart - 1);
                        if (!Text.Equals(decimalText))
                        {
                            e.Handled = false;
                        }
                    }
                }
                else
                {
                    e.Handled = false;
                }
            }
            else if (e.KeyChar == '\t' || e.KeyChar == '\r')
            {
                // With UseDefaultTabOrder, a Tab reaching this point is swallowed because
                // IsInputKey already dealt with it. Enter, or Tab without default order, commits:
                // a valid value raises ValueEnteringFinished during a session and then moves focus
                // to ControlToFocusOnLeave unless cancelled; an invalid value shows its error.
                if (UseDefaultTabOrder && e.KeyChar == '\t')
                {
                    e.Handled = true;
                }
                else if (CheckFinalTextBoxValueIsValidAndSetCurrentErrorType(Text))
                {
                    e.Handled = true;
                    if (valueEnteringStarted)
                    {
                        if (ValueEnteringFinished != null)
                        {
                            CancelEventArgs eve = new CancelEventArgs();
                            setErrorMessageExternally = false;
                            ValueEnteringFinished(this, eve);
                            if (eve.Cancel)
                            {
                                Focus();
                            }
                            else
                            {
                                valueEnteringStarted = false;
                                if (controlToFocusOnLeave != null)
                                {
                                    controlToFocusOnLeave.Focus();
                                }
                            }
                        }
                        else
                        {
                            if (controlToFocusOnLeave != null)
                            {
                                controlToFocusOnLeave.Focus();
                            }
                        }
                    }
                    else
                    {
                        if (controlToFocusOnLeave != null)
                        {
                            controlToFocusOnLeave.Focus();
                        }
                    }
                }
                else
                {
                    SetErrorMessage(currentErrorType);
                }
            }
            else if (e.KeyChar == (char)27)
            {
                e.Handled = false;
            }
            else
            {
                e.Handled = false;
            }
            // The first released editing character opens the session. Tab, Enter, Escape and
            // refused keys never do.
            if (!valueEnteringStarted && e.KeyChar != '\t' && e.KeyChar != '\r' && e.KeyChar != (char)27 && e.Handled == false)
            {
                valueEnteringStarted = true;
                if (ValueEnteringStarted != null)
                {
                    ValueEnteringStarted(this, new EventArgs());
                }
            }
        }

        /// <summary>
        /// Judges partial text while typing. Lone forms such as "-", the separator, "-" plus
        /// separator and "+" plus separator are accepted so typing can continue, subject to the
        /// sign and integer rules. Anything else must parse; zero and range are not checked yet.
        /// </summary>
        private bool CheckValueIsValid(string textToValidate)
        {
            string decimalSeparator = NumberDecimalSeparator.ToString();
            bool checkResult = false;
            if (string.IsNullOrEmpty(textToValidate))
            {
                checkResult = false;
            }
            else if (textToValidate == decimalSeparator)
            {
                checkResult = !integersOnly;
            }
            else if (textToValidate == "-")
            {
                checkResult = !negativeNotAllowed;
            }
            else if (textToValidate == "+")
            {
                checkResult = true;
            }
            else if (textToValidate == "-" + decimalSeparator)
            {
                if (negativeNotAllowed || integersOnly)
                {
                    if (negativeNotAllowed)
                    {
                        checkResult = false;
                    }
                    else if (integersOnly)
                    {
                        checkResult = false;
                    }
                }
                else
                {
                    checkResult = true;
                }
            }
            else if (textToValidate == "+" + decimalSeparator)
            {
                checkResult = !integersOnly;
            }
            else if (ValidateText(textToValidate) == ErrorType.None)
            {
                checkResult = true;
            }
            return checkResult;
        }

        /// <summary>
        /// Empty overrides: the ContextMenuChanged and ContextMenuStripChanged events are not
        /// raised when OnMouseDown assigns a new menu.
        /// </summary>
        protected override void OnContextMenuChanged(EventArgs e)
        {
        }

        protected override void OnContextMenuStripChanged(EventArgs e)
        {
        }

        /// <summary>
        /// Pasting an empty string over the selection deletes it, and a session then opens if none
        /// is open.
        /// </summary>
        private void mnuDelete_Clicked(object sender, EventArgs args)
        {
            if (SelectionLength > 0)
            {
                Paste(string.Empty);
                if (!valueEnteringStarted)
                {
                    valueEnteringStarted = true;
                    if (ValueEnteringStarted != null)
                    {
                        ValueEnteringStarted(this, new EventArgs());
                    }
                }
            }
        }

        /// <summary>
        /// Puts the caret back at the start of the removed range, then opens a session if none is
        /// open.
        /// </summary>
        private void mnuCut_Clicked(object sender, EventArgs args)
        {
            if (SelectionLength > 0)
            {
                int selectionStart = SelectionStart;
                Cut();
                SelectionStart = selectionStart;
                if (!valueEnteringStarted)
                {
                    valueEnteringStarted = true;
                    if (ValueEnteringStarted != null)
                    {
                        ValueEnteringStarted(this, new EventArgs());
                    }
                }
            }
        }

        /// <summary>
        /// The clipboard text must pass CanPastingProceed and parse as a float. The candidate built
        /// from the parsed value's default string must also pass CheckValueIsValid before the
        /// clipboard contents are pasted.
        /// </summary>
        private void mnuPaste_Clicked(object sender, EventArgs args)
        {
            string text = Clipboard.GetText();
            float value;
            if (CanPastingProceed(text) == false || !float.TryParse(text, out value))
            {
                return;
            }

            string decimalValue = Text.Substring(0, SelectionStart) + value.ToString() + Text.Substring(SelectionStart + SelectionLength, Text.Length - (SelectionStart + SelectionLength));
            if (!CheckValueIsValid(decimalValue))
            {
                return;
            }

            Paste();
            if (!valueEnteringStarted)
            {
                valueEnteringStarted = true;
                if (ValueEnteringStarted != null)
                {
                    ValueEnteringStarted(this, new EventArgs());
                }
            }
        }

        /// <summary>
        /// Empty text is refused. A '+' anywhere is refused, and a '-' is refused when negatives
        /// are forbidden or the caret is not at position 0. Only the caret position is tested here,
        /// so "1-2" pasted at 0 passes this step and is stopped later by parsing.
        /// </summary>
        private bool CanPastingProceed(string textToPaste)
        {
            bool result = false;
            if (textToPaste.Length > 0)
            {
                result = true;
            }
            for (int i = 0; i < textToPaste.Length; i++)
            {
                if (textToPaste[i] == '+')
                {
                    result = false;
                    break;
                }
                else if (textToPaste[i] == '-')
                {
                    if (negativeNotAllowed)
                    {
                        result = false;
                        break;
                    }
                    else if (SelectionStart != 0)
                    {
                        result = false;
                        break;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Copies the selection and keeps SelectionStart where it was.
        /// </summary>
        private void mnuCopy_Clicked(object sender, EventArgs args)
        {
            if (SelectionLength > 0)
            {
                int selectionStart = SelectionStart;
                Copy();
                SelectionStart = selectionStart;
            }
        }

        private void mnuSelectAll_Clicked(object sender, EventArgs args)
        {
            SelectWholeTextWhileMovingToStartOfTheText();
        }

        private void mnuUndo_Clicked(object sender, EventArgs args)
        {
            Undo();
        }

        /// <summary>
        /// Any mouse press hides the watermark. A right press builds a new menu each time: Undo is
        /// enabled only during a session, Cut, Copy and Delete only with a selection, and Select
        /// All only when some text is unselected. Other buttons select all text on a double click
        /// before normal handling.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            EnableWaterMark(false);
            if (e.Button == MouseButtons.Right)
            {
                Focus();
                ContextMenu conMenu = new ContextMenu();
                MenuItem miCut = new MenuItem("Cut", mnuCut_Clicked);
                MenuItem miCopy = new MenuItem("Copy", mnuCopy_Clicked);
                MenuItem miPaste = new MenuItem("Paste", mnuPaste_Clicked);
                MenuItem miDelete = new MenuItem("Delete", mnuDelete_Clicked);
                MenuItem miSelectAll = new MenuItem("SelectAll", mnuSelectAll_Clicked);
                MenuItem miUndo = new MenuItem("Undo", mnuUndo_Clicked);

                MenuItem seperator1 = new MenuItem("-");
                MenuItem seperator2 = new MenuItem("-");

                conMenu.MenuItems.Add(miUndo);
                conMenu.MenuItems.Add(seperator1);
                conMenu.MenuItems.Add(miCut);
                conMenu.MenuItems.Add(miCopy);
                conMenu.MenuItems.Add(miPaste);
                conMenu.MenuItems.Add(miDelete);
                conMenu.MenuItems.Add(seperator2);
                conMenu.MenuItems.Add(miSelectAll);

                miPaste.Enabled = true;

                if (valueEnteringStarted)
                {
                    miUndo.Enabled = true;
                }
                else
                {
                    miUndo.Enabled = false;
                }

                if (SelectionLength > 0)
                {
                    miCut.Enabled = true;
                    miCopy.Enabled = true;
                    miDelete.Enabled = true;
                }
                else
                {
                    miCut.Enabled = false;
                    miCopy.Enabled = false;
                    miDelete.Enabled = false;
                }

                if (SelectionLength < Text.Length)
                {
                    miSelectAll.Enabled = true;
                }
                else
                {
                    miSelectAll.Enabled = false;
                }
                ContextMenu = conMenu;
            }
            else
            {
                if (e.Clicks == 2)
                {
                    SelectWholeTextWhileMovingToStartOfTheText();
                }
                base.OnMouseDown(e);
            }
        }

        /// <summary>
        /// Filtering runs first; the base class, and with it the KeyPress event, sees only
        /// characters left unhandled.
        /// </summary>
        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            ValidateTextBoxOnKeyPress(e);
            if (!e.Handled)
            {
                base.OnKeyPress(e);
            }
        }

        /// <summary>
        /// Creates the error provider and timer in the components container and hooks TextChanged.
        /// The timer's interval set here is replaced by ErrorMessageShowingDelay before each start.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.errorProvider = new System.Windows.Forms.ErrorProvider(this.components);
            this.tmrErrorShow = new System.Windows.Forms.Timer(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).BeginInit();
            this.SuspendLayout();

            this.tmrErrorShow.Interval = 60;
            this.tmrErrorShow.Tick += new System.EventHandler(this.tmrErrorshow_Tick);
            // 
            // NumericTextBox
            // 
            this.TextChanged += new System.EventHandler(this.NumericTextBox_TextChanged);
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).EndInit();
            this.ResumeLayout(false);

        }

        /// <summary>
        /// Delete opens a session only when there is something to delete: a selection or a
        /// character after the caret. Escape during a session closes it and raises
        /// ValueEnteringCanceled; outside a session it goes to the base class. That last case is
        /// the only call to base.OnKeyDown, so no other key raises KeyDown.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            EnableWaterMark(false);
            if (e.KeyData == Keys.Delete)
            {
                if (SelectionLength == 0)
                {
                    if (SelectionStart < Text.Length)
                    {
                        e.Handled = false;
                        valueEnteringStarted = true;
                        if (ValueEnteringStarted != null)
                        {
                            ValueEnteringStarted(this, new EventArgs());
                        }
                    }
                }
                else
                {
                    e.Handled = false;
                    valueEnteringStarted = true;
                    if (ValueEnteringStarted != null)
                    {
                        ValueEnteringStarted(this, new EventArgs());
                    }
                }
            }
            else if (e.KeyData == Keys.Escape)
            {
                if (valueEnteringStarted)
                {
                    valueEnteringStarted = false;
                    if (ValueEnteringCanceled != null)
                    {
                        ValueEnteringCanceled(this, new EventArgs());
                    }
                }
                else
                {
                    KeyEventArgs eve = new KeyEventArgs(e.KeyData);
                    base.OnKeyDown(eve);
                }
            }
            else if (e.KeyCode == Keys.Left || e.KeyCode == Keys.Right || e.KeyCode == Keys.Up || e.KeyCode == Keys.Down || e.KeyCode == Keys.Home || e.KeyCode == Keys.End)
            {
                e.Handled = false;
            }
            // Ctrl+A selects everything and sets SuppressKeyPress, so no character reaches
            // OnKeyPress.
            if (e.KeyData == (Keys.A | Keys.Control))
            {
                SelectAll();
                e.Handled = true;
                e.SuppressKeyPress = true;
            }
        }

        /// <summary>
        /// Empty override, so KeyUp is not raised for this control.
        /// </summary>
        protected override void OnKeyUp(KeyEventArgs e)
        {
        }

        /// <summary>
        /// Checks type, sign and zero for the whole value when committing or reporting. Integer
        /// mode rejects fractions and values outside int; float mode accepts exponent forms such as
        /// "1e3", which can arrive by pasting.
        /// </summary>
        private ErrorType ValidateTextInFinalValidation(string textToValidate)
        {
            ErrorType result = ErrorType.None;
            if (integersOnly)
            {
                int valueInInteger;
                if (!int.TryParse(textToValidate, out valueInInteger))
                {
                    result = ErrorType.Integer;
                }
                else if (negativeNotAllowed && valueInInteger < 0)
                {
                    result = ErrorType.Negative;
                }
                else if (zeroNotAllowed && valueInInteger == 0)
                {
                    result = ErrorType.Zero;
                }
            }
            else
            {
                float valueInFloat;
                if (!float.TryParse(textToValidate, out valueInFloat))
                {
                    result = ErrorType.Decimal;
                }
                else if (negativeNotAllowed && valueInFloat < 0)
                {
                    result = ErrorType.Negative;
                }
                else if (zeroNotAllowed && valueInFloat == 0)
                {
                    result = ErrorType.Zero;
                }
            }
            return result;
        }

        /// <summary>
        /// Typing-time version without the zero test, so "0" and "0.0" can be built up.
        /// ZeroNotAllowed is enforced only by ValidateTextInFinalValidation.
        /// </summary>
        private ErrorType ValidateText(string textToValidate)
        {
            ErrorType result = ErrorType.None;
            if (integersOnly)
            {
                int valueInInteger;
                if (!int.TryParse(textToValidate, out valueInInteger))
                {
                    result = ErrorType.Integer;
                }
                else if (negativeNotAllowed && valueInInteger < 0)
                {
                    result = ErrorType.Negative;
                }
            }
            else
            {
                float valueInFloat;
                if (!float.TryParse(textToValidate, out valueInFloat))
                {
                    result = ErrorType.Decimal;
                }
                else if (negativeNotAllowed && valueInFloat < 0)
                {
                    result = ErrorType.Negative;
                }
            }
            return result;
        }

        /// <summary>
        /// The lower bound is inclusive or strict according to allowEqualToMinimumLimit. The upper
        /// bound is first tested inclusively, then strictly if allowEqualToMaximumLimit is false.
        /// With bounds 0 and 10 and both flags false, "0" and "10" fail and "9.99" passes; text
        /// that does not parse returns false.
        /// </summary>
        private bool WithingRange(string textToValidate)
        {
            bool result = false;
            if (integersOnly)
            {
                int valueInInteger;
                if (int.TryParse(textToValidate, out valueInInteger))
                    if (((allowEqualToMinimumLimit && valueInInteger >= minimumAllowed) || (!allowEqualToMinimumLimit && valueInInteger > minimumAllowed)) && valueInInteger <= maximumAllowed)
                    {
                        if ((allowEqualToMaximumLimit && valueInInteger <= maximumAllowed) || (!allowEqualToMaximumLimit && valueInInteger < maximumAllowed))
                        {
                            result = true;
                        }
                    }
            }
            else
            {
                float valueInFloat;
                if (float.TryParse(textToValidate, out valueInFloat))
                    if (((allowEqualToMinimumLimit && valueInFloat >= minimumAllowed) || (!allowEqualToMinimumLimit && valueInFloat > minimumAllowed)) && valueInFloat <= maximumAllowed)
                    {
                        if ((allowEqualToMaximumLimit && valueInFloat <= maximumAllowed) || (!allowEqualToMaximumLimit && valueInFloat < maximumAllowed))
                        {
                            result = true;
                        }
                    }
            }
            return result;
        }

        private void ClearErrorMessage()
        {
            errorProvider.Clear();
        }

        /// <summary>
        /// Ends an open session from outside; it does nothing if none is open. The flag is cleared
        /// first. A valid value then raises ValueEnteringFinished and moves focus as Enter does,
        /// while an invalid one raises ValueEnteringCanceled without showing its error.
        /// </summary>
        private void PerformValueEnteringFinish()
        {
            if (valueEnteringStarted)
            {
                valueEnteringStarted = false;
                if (CheckFinalTextBoxValueIsValidAndSetCurrentErrorType(Text))
                {
                    if (ValueEnteringFinished != null)
                    {
                        CancelEventArgs eve = new CancelEventArgs();
                        setErrorMessageExternally = false;
                        ValueEnteringFinished(this, eve);
                        if (eve.Cancel)
                        {
                            Focus();
                        }
                        else
                        {
                            if (controlToFocusOnLeave != null)
                            {
                                controlToFocusOnLeave.Focus();
                            }
                        }
                    }
                    else
                    {
                        if (controlToFocusOnLeave != null)
                        {
                            controlToFocusOnLeave.Focus();
                        }
                    }
                }
                else
                {
                    if (ValueEnteringCanceled != null)
                    {
                        ValueEnteringCanceled(this, new EventArgs());
                    }
                }
            }
        }

        /// <summary>
        /// With ShowScientificNotations off, formats beginning with a lowercase 'g' are rewritten
        /// without an exponent. Any other format, including an uppercase 'G', is returned as
        /// formatted.
        /// </summary>
        private string FindStringValueOfNumeber(float value)
        {
            string stringvalue = value.ToString(textFormat, CultureInfo.CurrentCulture);
            if (showScientificNotations == false && string.IsNullOrEmpty(textFormat) == false && textFormat.Length > 0 && textFormat[0] == 'g')
                stringvalue = FindStringAfterRemovingScientificNotations(value);
            return stringvalue;
        }

        /// <summary>
        /// Returns the position of the first 'e', or of 'E' when there is no 'e', or -1 when there
        /// is neither. For example, "1.23e+04" gives 4.
        /// </summary>
        private static int FindScientificNotationStartIndex(string stringOfTheNumber)
        {
            int scientificNotationStartIndex = -1;
            if (stringOfTheNumber.Contains("e"))
                scientificNotationStartIndex = stringOfTheNumber.IndexOf('e');
            else if (stringOfTheNumber.Contains("E"))
                scientificNotationStartIndex = stringOfTheNumber.IndexOf('E');
            return scientificNotationStartIndex;
        }

        /// <summary>
        /// Handles exponents of the form e-NN. With ZeroNotAllowed, the result is leading zeros
        /// plus the rounded mantissa, so it never becomes zero: "1.23e-05" gives "0.0000" + "1" =
        /// "0.00001". A mantissa that rounds to 10, as in "9.6e-05", drops one zero and appends 1,
        /// giving "0.0001". Otherwise the value is rounded to one fewer decimal than the 'g'
        /// precision, so under "g3" 1.23e-05 rounds to 0 and gives "0".
        /// </summary>
        private string FindStringAfterRemovingNegativeScientificNotations(string stringOfTheNumber, int scientificNotationStartIndex, float number)
        {
            string result = string.Empty;
            if (zeroNotAllowed)
            {
                result = AddFirstZerosToAvoidScientificNotation(stringOfTheNumber, scientificNotationStartIndex);
                float valueInbeforScientificNotation;
                if (float.TryParse(stringOfTheNumber.Remove(scientificNotationStartIndex), out valueInbeforScientificNotation))
                {
                    string valueinDecimal = valueInbeforScientificNotation.ToString("f0", CultureInfo.CurrentCulture);
                    if (valueinDecimal == "10")
                    {
                        result = result.Remove(result.Length - 1, 1);
                        result += 1;
                    }
                    else
                        result += valueinDecimal;
                }
            }
            else
            {
                string precision = textFormat.Substring(1);
                int precisionValue = 0;
                if (int.TryParse(precision, out precisionValue) && precisionValue > 0)
                {
                    float roundValue = (float)Math.Round(number, precisionValue - 1);
                    if (roundValue != 0)
                    {
                        result = roundValue.ToString("f" + (precisionValue - 1).ToString(), CultureInfo.CurrentCulture);
                    }
                    else
                    {
                        result = "0";
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Reads the exponent digits after the 'e' and its sign, then builds "0", the separator and
        /// exponent minus one zeros, so "05" gives "0.0000". Returns empty when nothing follows the
        /// sign or the digits do not parse.
        /// </summary>
        private static string AddFirstZerosToAvoidScientificNotation(string stringOfTheNumber, int scientificNotationStartIndex)
        {
            string result = string.Empty;
            if (scientificNotationStartIndex + 2 < stringOfTheNumber.Length)
            {
                string powerValue = stringOfTheNumber.Substring(scientificNotationStartIndex + 2);
                int power = 0;
                if (int.TryParse(powerValue, out power))
                {
                    result = "0" + NumberDecimalSeparator;
                    for (int powerAdd1 = 0; powerAdd1 < power - 1; powerAdd1++)
                    {
                        result = result + "0";
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// A positive exponent is replaced by fixed notation with no decimals, so 12345 under "g3"
        /// ("1.23e+04") becomes "12345". A negative exponent goes to
        /// FindStringAfterRemovingNegativeScientificNotations, and a string with no exponent is
        /// returned as formatted.
        /// </summary>
        private string FindStringAfterRemovingScientificNotations(float number)
        {
            string stringOfTheNumber = number.ToString(textFormat, CultureInfo.CurrentCulture);
            int scientificNotationStartIndex = FindScientificNotationStartIndex(stringOfTheNumber);
            string result = stringOfTheNumber;
            if (scientificNotationStartIndex >= 0)
            {
                if (scientificNotationStartIndex < stringOfTheNumber.Length - 1)
                {
                    if (stringOfTheNumber[scientificNotationStartIndex + 1] != '-')
                        result = number.ToString("f0", CultureInfo.CurrentCulture);
                    else
                        result = FindStringAfterRemovingNegativeScientificNotations(stringOfTheNumber, scientificNotationStartIndex, number);
                }
            }
            return result;
        }

        /// <summary>
        /// Enabling or disabling reapplies both colors: the remembered ones, or the fixed grays.
        /// </summary>
        private void NumericTextBox_EnabledChanged(object sender, EventArgs e)
        {
            SetBackColorForcefully();
            SetForeColorForcefully();
        }

        /// <summary>
        /// Records a color set from outside as the enabled color, then reapplies it so that a
        /// disabled box stays gray.
        /// </summary>
        private void NumericTextBox_BackColorChanged(object sender, EventArgs e)
        {
            if (!suspendUIEvent)
            {
                defaultBackColor = BackColor;
                SetBackColorForcefully();
            }
        }

        private void NumericTextBox_ForeColorChanged(object sender, EventArgs e)
        {
            if (!suspendUIEvent)
            {
                defaultForeColor = ForeColor;
                SetForeColorForcefully();
            }
        }

        /// <summary>
        /// Setting BackColor raises BackColorChanged again, so the suspend flag brackets the
        /// assignment. Without it, the gray would be recorded as the user's color.
        /// </summary>
        private void SetBackColorForcefully()
        {
            Color resultColor = defaultBackColor;
            if (!Enabled)
            {
                resultColor = Color.FromArgb(224, 224, 224);
            }
            suspendUIEvent = true;
            BackColor = resultColor;
            suspendUIEvent = false;
        }

        private void SetForeColorForcefully()
        {
            Color resultColor = defaultForeColor;
            if (!Enabled)
            {
                resultColor = Color.FromArgb(213, 213, 213);
            }
            suspendUIEvent = true;
            ForeColor = resultColor;
            suspendUIEvent = false;
        }

        /// <summary>
        /// Acts only when the state actually changes, so repeated calls with the same value do
        /// nothing.
        /// </summary>
        private void EnableWaterMark(bool enable)
        {
            if (enable != waterMarkTextEnabled)
            {
                if (enable)
                {
                    SetEnableWaterMarkCharacteristis();
                }
                else
                {
                    SetDisbaleWaterMarkCharacteristis();
                }
            }
        }

        /// <summary>
        /// Runs only while UserPaint is on, which SetEnableWaterMarkCharacteristis turns on. When
        /// the box is unfocused it draws the watermark, or the text when the watermark is off, in
        /// half-transparent gray at the top-left corner.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            if (!Focused && showWatermarkText)
            {
                using (Font newVersionOfFont = new Font(Font.FontFamily, Font.Size, Font.Style, Font.Unit))
                using (SolidBrush watermarkTextColor = new SolidBrush(Color.FromArgb(127, Color.Gray)))
                {
                    string textToShow = waterMarkTextEnabled ? WatermarkText : Text;
                    e.Graphics.DrawString(textToShow, newVersionOfFont, watermarkTextColor, new PointF(0, 0));
                }
                base.OnPaint(e);
            }
        }

        /// <summary>
        /// Works only when ShowWatermarkText is set. It empties the text, switches to custom
        /// painting so OnPaint draws the watermark, and repaints at once.
        /// </summary>
        private void SetEnableWaterMarkCharacteristis()
        {
            if (showWatermarkText)
            {
                Text = string.Empty;
                SetStyle(ControlStyles.UserPaint, true);
                waterMarkTextEnabled = true;
                Refresh();
            }
        }

        /// <summary>
        /// Returns to native painting and rebuilds Font from the saved copy. Assigning Font raises
        /// FontChanged, which refreshes that copy.
        /// </summary>
        private void SetDisbaleWaterMarkCharacteristis()
        {
            waterMarkTextEnabled = false;
            SetStyle(ControlStyles.UserPaint, false);
            if (defaultFont != null)
            {
                Font = new Font(defaultFont.FontFamily, defaultFont.Size, defaultFont.Style, defaultFont.Unit, 0);
            }
        }

        /// <summary>
        /// Leaving always ends the session without raising an event. An invalid value shows its
        /// error whatever ShowErrorMessageAtTextChange says.
        /// </summary>
        protected override void OnLeave(EventArgs e)
        {
            valueEnteringStarted = false;
            if (!CheckFinalTextBoxValueIsValidAndSetCurrentErrorType(Text))
            {
                SetErrorMessage(currentErrorType);
            }
            base.OnLeave(e);
        }

        /// <summary>
        /// Each of these helpers sends one window message to the control's own handle through
        /// SendMessage, with a position argument derived from the control's width.
        /// </summary>
        private void SetMessageMouseUpAtStart()
        {
            User32NativeMethods.SendMessage(Handle, (WindowMessage)514, 0, -(Size.Width * 3));
        }

        private void SetMessagemouseUpAtEnd()
        {
            User32NativeMethods.SendMessage(Handle, (WindowMessage)514, 0, Size.Width * 3);
        }

        private void SetMessageMouseDownAtEnd()
        {
            User32NativeMethods.SendMessage(Handle, (WindowMessage)513, 0, Size.Width * 3);
        }

        private void SetMessageMouseMoveFromEndToStart()
        {
            User32NativeMethods.SendMessage(Handle, (WindowMessage)512, Size.Width, -(Size.Width * 3));
        }

        /// <summary>
        /// Sends the helpers' messages in the order their names give: press at end, release at end,
        /// press at end, move to start, release at start. The text box handles them as a drag
        /// across the whole text. Double click, Select All and TextBoxValue use this.
        /// </summary>
        private void SelectWholeTextWhileMovingToStartOfTheText()
        {
            SetMessageMouseDownAtEnd();
            SetMessagemouseUpAtEnd();
            SetMessageMouseDownAtEnd();
            SetMessageMouseMoveFromEndToStart();
            SetMessageMouseUpAtStart();
        }

        /// <summary>
        /// Shows the error type stored by the last text change, then stops so it fires only once.
        /// </summary>
        private void tmrErrorshow_Tick(object sender, EventArgs e)
        {
            SetErrorMessage(currentErrorType);
            tmrErrorShow.Stop();
        }
        #endregion Private Methods

        #region Constructors
        /// <summary>
        /// InitializeComponent runs first because it creates the timer and hooks TextChanged. The
        /// bounds are assigned to their fields directly, so float.MinValue and float.MaxValue are
        /// not rounded through TextFormat. MaxLength goes through its 15-character cap.
        /// </summary>
        public NumericTextBox()
        {
            InitializeComponent();
            FontChanged += NumericTextBox_FontChanged;
            watermarkText = string.Empty;
            showWatermarkText = true;
            errorProvider = new ErrorProvider();
            errorProvider.BlinkStyle = ErrorBlinkStyle.AlwaysBlink;
            minimumAllowed = float.MinValue;
            maximumAllowed = float.MaxValue;
            textFormat = "f5";
            showErrorMessageAtTextChange = true;
            MaxLength = 8;
            SelectionLength = 0;
            errorMessageShowingDelay = 1000;
            currentErrorType = ErrorType.None;
            allowEqualToMinimumLimit = true;
            AllowEqualToMaximumLimit = true;
            useDefaultTabOrder = true;
            tooltip = new ToolTip();

            // The initial font and colors are captured before the change handlers are attached, so
            // these first values are the ones restored later.
            defaultFont = (Font)Font.Clone();

            defaultBackColor = BackColor;
            defaultForeColor = ForeColor;

            EnabledChanged += NumericTextBox_EnabledChanged;
            BackColorChanged += NumericTextBox_BackColorChanged;
            ForeColorChanged += NumericTextBox_ForeColorChanged;
        }

        /// <summary>
        /// Keeps the saved font in step with every font change, including the one made when the
        /// watermark is turned off.
        /// </summary>
        private void NumericTextBox_FontChanged(object sender, EventArgs e)
        {
            defaultFont = (Font)Font.Clone();
        }

        #endregion Constructors

        #region Public Methods
        /// <summary>
        /// Every box is cleared and checked with no early exit, so all errors disappear even after
        /// a failure. Empty text counts as invalid here.
        /// </summary>
        public static bool ValidateTextBoxes(params NumericTextBox[] textBoxes)
        {
            bool result = true;
            for (int nTextBoxCount = 0; nTextBoxCount < textBoxes.Length; nTextBoxCount++)
            {
                textBoxes[nTextBoxCount].ClearErrorMessage();
                if (!textBoxes[nTextBoxCount].ValueIsValid)
                    result = false;
            }
            return result;
        }

        /// <summary>
        /// Every box is checked and shows its own message, so all invalid boxes are marked at once.
        /// </summary>
        public static bool ValidateTextBoxesAndShowError(params NumericTextBox[] textBoxes)
        {
            bool result = true;
            for (int nTextBoxCount = 0; nTextBoxCount < textBoxes.Length; nTextBoxCount++)
            {
                if (!textBoxes[nTextBoxCount].IsValueValidAndSetError())
                    result = false;
            }
            return result;
        }

        public void ClearError()
        {
            setErrorMessageExternally = false;
            ClearErrorMessage();
        }

        /// <summary>
        /// The message stays until ClearError, a text change or a commit resets the flag, because
        /// SetErrorMessage ignores internal errors until then.
        /// </summary>
        public void ShowError(string errorMessage)
        {
            setErrorMessageExternally = true;
            errorProvider.SetError(this, errorMessage);
        }

        /// <summary>
        /// Ends each box's session in array order. Only boxes with an open session do anything, and
        /// each may move focus.
        /// </summary>
        public static void PerformValueEnteringFinishOnTextBoxes(params NumericTextBox[] textBoxes)
        {
            for (int nTextBoxCount = 0; nTextBoxCount < textBoxes.Length; nTextBoxCount++)
            {
                textBoxes[nTextBoxCount].PerformValueEnteringFinish();
            }
        }

        /// <summary>
        /// Validates, records the error type and shows the matching message. The message is cleared
        /// when the value is valid or when empty text is allowed.
        /// </summary>
        public bool IsValueValidAndSetError()
        {
            bool result = CheckFinalTextBoxValueIsValidAndSetCurrentErrorType(Text);
            SetErrorMessage(currentErrorType);
            return result;
        }
        #endregion Public Methods
    }
}
