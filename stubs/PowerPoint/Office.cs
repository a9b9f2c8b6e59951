// Stand-in for the Office and VSTO runtimes, which don't exist here: the Microsoft.Office.Core types that OSCPoint
// uses, and RibbonHost, PowerPoint's side of an add-in's ribbon. It reads the add-in's ribbon XML and calls the
// add-in's onLoad, getPressed and onAction callbacks by name, as PowerPoint does.
using System;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.Office.Core
{
    public enum MsoTriState
    {
        msoTrue = -1,
        msoFalse = 0
    }

    public enum MsoShapeType
    {
        msoMedia = 16
    }

    public interface IRibbonUI
    {
        void Invalidate();
    }

    public interface IRibbonExtensibility
    {
        string GetCustomUI(string RibbonID);
    }

    public interface IRibbonControl
    {
        string Id { get; }
    }

    public class RibbonHost : IRibbonUI
    {
        private class RibbonControl : IRibbonControl
        {
            public string Id { get; set; }
        }

        private readonly IRibbonExtensibility extensibility;
        private readonly XElement customUI;

        public RibbonHost(IRibbonExtensibility extensibility)
        {
            this.extensibility = extensibility;
            customUI = XElement.Parse(extensibility.GetCustomUI("Microsoft.PowerPoint.Presentation"));
            Call(customUI, "onLoad", this);
        }

        public void Invalidate()
        {
            Console.WriteLine("Ribbon: " + string.Join(", ", CheckBoxes().Select(box => Label(box) + " " + (Pressed(box) ? "on" : "off"))));
        }

        // a click on a checkbox: onAction with its new state
        public void Click(string id)
        {
            XElement box = CheckBoxes().FirstOrDefault(element => (string)element.Attribute("id") == id);
            if (box == null)
            {
                Console.WriteLine("Ribbon: no checkbox " + id);
                return;
            }
            Call(box, "onAction", new RibbonControl { Id = id }, !Pressed(box));
            Console.WriteLine("Ribbon: " + Label(box) + " " + (Pressed(box) ? "on" : "off"));
        }

        private bool Pressed(XElement box)
        {
            return (bool)Call(box, "getPressed", new RibbonControl { Id = (string)box.Attribute("id") });
        }

        private System.Collections.Generic.IEnumerable<XElement> CheckBoxes()
        {
            return customUI.Descendants(customUI.Name.Namespace + "checkBox");
        }

        private static string Label(XElement box)
        {
            return (string)box.Attribute("label");
        }

        private object Call(XElement element, string callback, params object[] args)
        {
            return extensibility.GetType().GetMethod((string)element.Attribute(callback)).Invoke(extensibility, args);
        }
    }
}

namespace Microsoft.VisualStudio.Tools.Applications.Runtime
{
    // OSCPoint imports this namespace and uses nothing from it; a namespace exists in an assembly only through a type.
    internal static class Empty
    {
    }
}
