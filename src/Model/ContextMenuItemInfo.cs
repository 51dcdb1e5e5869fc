/*
 * A plain data holder for one context menu entry: key, display text, enabled and visible state,
 * image, free-form tag and a list of child entries, plus a Click event raised through
 * PerformClick. Both constructors start an item enabled and visible with an empty child list; the
 * second one also attaches a click handler.
 */
using System;
using System.Collections.Generic;

using System.Drawing;
namespace ZalmeFen.Controls.ControlCanvas.Model
{
    public class ContextMenuItemInfo
    {
        private string key;
        private string text;
        private bool enabled;
        private bool visible;
        private Image image;
        /// <summary>
        /// Each constructor creates this list and it has no setter, so callers build a submenu by
        /// adding to this list instead of replacing it.
        /// </summary>
        private List<ContextMenuItemInfo> subMenuItems;

        private object tag;
        public object Tag
        {
            get { return tag; }
            set { tag = value; }
        }

        public event EventHandler Click;

        /// <summary>
        /// Returns the live list typed as IList, so additions made by a caller appear directly in
        /// this item.
        /// </summary>
        public IList<ContextMenuItemInfo> SubMenuItems
        {
            get { return subMenuItems; }
        }

        public bool Enabled
        {
            get { return enabled; }
            set { enabled = value; }
        }

        public bool Visible
        {
            get { return visible; }
            set { visible = value; }
        }
        
        public Image Image
        {
            get { return image; }
            set { image = value; }
        }

        public string Key
        {
            get { return key; }
            set { key = value; }
        }

        public string Text
        {
            get { return text; }
            set { text = value; }
        }

        /// <summary>
        /// Raises Click with empty EventArgs and this item as sender; with no subscribers it does
        /// nothing.
        /// </summary>
        public void PerformClick()
        {
            if (Click != null)
            {
                Click(this, new EventArgs());
            }
        }

        /// <summary>
        /// 생성자
        /// </summary>
        /// <param name="key">Context Menu Item 고유 Key</param>
        /// <param name="text">Context Menu Item 표시 Text</param>
        public ContextMenuItemInfo(string key, string text)
        {
            this.key = key;
            this.text = text;
            this.enabled = true;
            this.visible = true;
            subMenuItems = new List<ContextMenuItemInfo>();
        }

        /// <summary>
        /// 생성자
        /// </summary>
        /// <param name="key">Context Menu Item 고유 Key</param>
        /// <param name="text">Context Menu Item 표시 Text</param>
        /// <param name="onClick">클릭시 호출될 함수 주소</param>
        public ContextMenuItemInfo(string key, string text, EventHandler onClick)
        {
            this.key = key;
            this.text = text;
            this.enabled = true;
            this.visible = true;
            subMenuItems = new List<ContextMenuItemInfo>();
            // Subscribing a null onClick leaves Click without handlers, so PerformClick stays a
            // no-op.
            Click += onClick;
        }
    }
}
