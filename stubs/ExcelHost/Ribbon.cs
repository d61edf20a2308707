// Stand-in for Excel's ribbon: reads an add-in's customUI XML and calls its callbacks as Office does.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using ExcelDna.Integration.CustomUI;

namespace ExcelHost
{
    public sealed class Ribbon : IRibbonUI
    {
        private static readonly string[] Controls = { "tab", "group", "box", "button", "toggleButton", "checkBox", "splitButton", "menu", "dynamicMenu", "contextMenu", "separator", "menuSeparator" };
        private readonly ExcelRibbon addIn;
        private readonly XElement customUI;
        private readonly List<XElement> dynamicItems = new List<XElement>();
        private XElement dynamicMenu;

        private Ribbon(ExcelRibbon addIn, XElement customUI)
        {
            this.addIn = addIn;
            this.customUI = customUI;
        }

        public int Invalidations { get; private set; }

        /// <summary>
        /// Only counts the calls; List and Press ask the callbacks afresh each time, while Office
        /// re-queries them only after an invalidation.
        /// </summary>
        public void Invalidate() => Invalidations++;

        /// <summary>
        /// Reads the ribbon's XML and calls its onLoad; null when the class gives no XML.
        /// </summary>
        public static Ribbon Load(ExcelRibbon addIn)
        {
            string xml = addIn.GetCustomUI("Microsoft.Excel.Workbook");
            if (string.IsNullOrWhiteSpace(xml))
                return null;
            Ribbon ribbon = new Ribbon(addIn, XElement.Parse(xml));
            string onLoad = (string)ribbon.customUI.Attribute("onLoad");
            if (onLoad != null)
                ribbon.Method(onLoad).Invoke(addIn, new object[] { ribbon });
            return ribbon;
        }

        /// <summary>
        /// The callbacks that customUI names, so a test can check that each exists.
        /// </summary>
        public IEnumerable<string> CallbackNames => customUI.DescendantsAndSelf().SelectMany(e => e.Attributes())
            .Where(a => a.Name.LocalName.StartsWith("on") || a.Name.LocalName.StartsWith("get") || a.Name.LocalName == "loadImage").Select(a => a.Value).Distinct();

        public MethodInfo Method(string name) => addIn.GetType().GetMethod(name, BindingFlags.Public | BindingFlags.Instance);

        private static string Id(XElement element) => ((string)element.Attribute("id") ?? (string)element.Attribute("idQ") ?? (string)element.Attribute("idMso") ?? "").Split(':').Last();

        private object Call(XElement element, string attribute, params object[] more)
        {
            string name = (string)element.Attribute(attribute);
            if (name == null)
                return null;
            HostRibbonControl control = new HostRibbonControl(Id(element), (string)element.Attribute("tag"));
            return Method(name).Invoke(addIn, new object[] { control }.Concat(more).ToArray());
        }

        public void List(Action<string> write)
        {
            foreach (XElement element in customUI.Descendants().Where(e => Controls.Contains(e.Name.LocalName)))
            {
                string line = new string(' ', 2 * element.Ancestors().Count(a => Controls.Contains(a.Name.LocalName))) + element.Name.LocalName + " " + Id(element);
                string label = (string)element.Attribute("label") ?? (string)Call(element, "getLabel");
                if (label != null)
                    line += " '" + label + "'";
                if (element.Attribute("onAction") != null || element.Attribute("getContent") != null)
                    line += " enabled=" + Enabled(element);
                foreach (string attribute in new[] { "getPressed", "getVisible" })
                {
                    object answer = Call(element, attribute);
                    if (answer != null)
                        line += " " + attribute.Substring(3).ToLowerInvariant() + "=" + answer;
                }
                if (element.Attribute("onAction") != null)
                    line += " onAction=" + (string)element.Attribute("onAction");
                write(line);
            }
        }

        /// <summary>
        /// The content of a dynamic menu, as Office asks for it when the menu drops.
        /// </summary>
        public void Menu(string id, Action<string> write)
        {
            XElement menu = customUI.Descendants().FirstOrDefault(e => Id(e) == id && e.Name.LocalName == "dynamicMenu");
            if (menu == null)
                return;
            if (!Enabled(menu))
            {
                write("refused: " + id + " is disabled");
                return;
            }
            XElement content = XElement.Parse((string)Call(menu, "getContent"));
            dynamicItems.Clear();
            dynamicMenu = menu;
            // Only button elements directly in the returned menu are listed and can be pressed,
            // whereas Office also shows other controls and nested menus of a dynamic menu.
            foreach (XElement item in content.Elements().Where(e => e.Name.LocalName == "button"))
            {
                dynamicItems.Add(item);
                write("  button " + Id(item) + " '" + (string)item.Attribute("label") + "'");
            }
        }

        private bool Enabled(XElement element)
        {
            // Only the getEnabled and getVisible callbacks count, and static enabled or visible
            // attributes are ignored, though Office honours them.
            return element.AncestorsAndSelf().All(e => Call(e, "getEnabled") as bool? != false && Call(e, "getVisible") as bool? != false);
        }

        /// <summary>
        /// Clicks a control as a user would: refused while Office shows it disabled or hidden; null when the ribbon has no such control.
        /// </summary>
        public string Press(string id, bool? pressed)
        {
            XElement element = customUI.Descendants().Concat(dynamicItems).FirstOrDefault(e => Id(e) == id && e.Attribute("onAction") != null);
            if (element == null)
                return null;
            if (!Enabled(dynamicItems.Contains(element) ? dynamicMenu : element))
                return "refused: " + id + " is disabled";
            bool toggle = element.Name.LocalName == "toggleButton" || element.Name.LocalName == "checkBox";
            // Without a getPressed callback each press passes true, whereas Office keeps and flips
            // the toggle's own state.
            if (toggle)
                Call(element, "onAction", pressed ?? !(bool)(Call(element, "getPressed") ?? false));
            else
                Call(element, "onAction");
            return "pressed " + id;
        }

        private sealed class HostRibbonControl : IRibbonControl
        {
            public HostRibbonControl(string id, string tag)
            {
                Id = id;
                Tag = tag;
            }

            public string Id { get; }

            public string Tag { get; }
        }
    }
}
