using System;
using System.Collections.Generic;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace TELVINIA.Web.Controls
{
    /// <summary>
    /// Place holder that keeps the controls added to it in code: their tree (types and ids) is saved in the view state
    /// and made again on the postback, so that their values and events come back.
    /// Each control is saved as "parent path;type;id" (<see cref="persistControl"/>), user controls by their virtual path.
    /// </summary>
    public class DynamicControlsPlaceholder : PlaceHolder
    {
        protected override void LoadViewState(object savedState)
        {
            object[] state = savedState as object[];
            if (state == null)
            {
                base.LoadViewState(savedState);
                return;
            }
            string[] controls = state[1] as string[];
            if (controls != null && Controls.Count == 0)
            {
                foreach (string item in controls)
                {
                    string[] parts = item.Split(';');
                    if (parts.Length < 3) continue;
                    Control parent = findByPath(parts[0]);
                    if (parent == null) continue;
                    Control control = restoreControlFromType(parts[1].Split(':'));
                    if (control == null) continue;
                    control.ID = parts[2];
                    parent.Controls.Add(control);
                }
            }
            base.LoadViewState(state[0]);
        }

        protected override object SaveViewState()
        {
            List<string> controls = new List<string>();
            persistChildren(this, "", controls);
            return new object[] { base.SaveViewState(), controls.ToArray() };
        }

        private void persistChildren(Control parent, string path, List<string> controls)
        {
            int i = 0;
            foreach (Control child in parent.Controls)
            {
                if (string.IsNullOrEmpty(child.ID)) child.ID = "dcp" + i;
                i++;
                controls.Add(persistControl(child, path));
                // the children of a user control come from its own markup
                if (!(child is UserControl)) persistChildren(child, path.Length == 0 ? child.ID : path + "/" + child.ID, controls);
            }
        }

        private Control findByPath(string path)
        {
            Control current = this;
            if (string.IsNullOrEmpty(path)) return current;
            foreach (string id in path.Split('/'))
            {
                Control next = null;
                foreach (Control c in current.Controls)
                    if (c.ID == id) { next = c; break; }
                if (next == null) return null;
                current = next;
            }
            return current;
        }

        /// <summary>
        /// The entry of a control: "<paramref name="controlCollectionName"/>;type;id" (type "UC:" + path for a user control).
        /// </summary>
        protected virtual string persistControl(Control control, string controlCollectionName)
        {
            string typeName = control is UserControl userControl && !string.IsNullOrEmpty(userControl.AppRelativeVirtualPath)
                ? "UC:" + userControl.AppRelativeVirtualPath
                : control.GetType().AssemblyQualifiedName.Replace(":", "");
            return controlCollectionName + ";" + typeName + ";" + control.ID;
        }

        /// <summary>
        /// Makes the control of a saved type (the type entry split at ':').
        /// </summary>
        protected virtual Control restoreControlFromType(string[] typeName)
        {
            if ("UC".Equals(typeName[0]) && typeName.Length > 1)
                return Page != null ? Page.LoadControl(typeName[1]) : null;
            Type type = Type.GetType(typeName[0], false);
            return type == null ? null : Activator.CreateInstance(type) as Control;
        }
    }
}
