// Stand-in: PowerPoint's ribbon. It reads the add-in's custom UI markup and calls the callbacks
// that the markup names (onLoad, getLabel, getEnabled, getVisible, onAction) on the add-in's
// ribbon object, as Office does.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Microsoft.Office.Core;

namespace PowerPointHost
{
    public class HostRibbon : IRibbonUI
    {
        private readonly object callbacks;
        private readonly List<XElement> controls = new List<XElement>();

        public HostRibbon(object callbacks, string customUI)
        {
            this.callbacks = callbacks;
            if (string.IsNullOrEmpty(customUI))
            {
                return;
            }
            var root = XElement.Parse(customUI);
            controls.AddRange(root.Descendants().Where(e => e.Attribute("id") != null));
            string onLoad = (string)root.Attribute("onLoad");
            if (onLoad != null)
            {
                call(onLoad, this);
            }
        }

        public int Invalidations { get; private set; }

        /// <summary>
        /// This only counts. List asks the callbacks again on every call, whereas Office keeps
        /// their answers until Invalidate or InvalidateControl is called.
        /// </summary>
        public void Invalidate() => Invalidations++;

        public void InvalidateControl(string ControlID) => Invalidations++;

        public void ActivateTab(string ControlID) { }

        /// <summary>Each control: id, label, enabled and visible, as its callbacks answer now.</summary>
        public IEnumerable<string> List()
        {
            return controls.Select(c => string.Format("{0,-28} {1,-36} enabled={2} visible={3}",
                (string)c.Attribute("id"), value(c, "label", ""), value(c, "enabled", true), value(c, "visible", true)));
        }

        public bool Click(string id)
        {
            var control = controls.FirstOrDefault(c => (string)c.Attribute("id") == id);
            string onAction = (string)control?.Attribute("onAction");
            if (onAction == null)
            {
                return false;
            }
            call(onAction, new Control(id));
            return true;
        }

        private T value<T>(XElement control, string name, T fallback)
        {
            var fixedValue = control.Attribute(name);
            if (fixedValue != null)
            {
                return (T)Convert.ChangeType(fixedValue.Value, typeof(T));
            }
            var getter = control.Attribute("get" + char.ToUpperInvariant(name[0]) + name.Substring(1));
            return getter == null ? fallback : (T)call(getter.Value, new Control((string)control.Attribute("id")));
        }

        private object call(string name, object argument)
        {
            MethodInfo method = callbacks.GetType().GetMethod(name);
            if (method == null)
            {
                throw new MissingMethodException(callbacks.GetType().FullName, name);
            }
            return method.Invoke(callbacks, new[] { argument });
        }

        private class Control : IRibbonControl
        {
            public Control(string id) { Id = id; }

            public string Id { get; }
        }
    }
}
