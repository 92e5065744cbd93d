// The phone's XAML reader, as far as the app's pages need it: elements, x:Name fields, event handlers, plain properties.
using System;
using System.Globalization;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;

internal static class Xaml
{
    internal static readonly XNamespace X = "http://schemas.microsoft.com/winfx/2006/xaml";

    internal static XElement Read(Assembly assembly, string path) => XDocument.Load(assembly.GetManifestResourceStream(path)).Root;

    internal static void Fill(object component, object element, XElement xaml)
    {
        Type type = element.GetType();
        foreach (XAttribute attribute in xaml.Attributes())
        {
            if (attribute.Name == X + "Name")
            {
                component.GetType().GetField(attribute.Value, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(component, element);
            }
            else if (attribute.Name.Namespace != XNamespace.None)
            {
                continue;
            }
            else if (type.GetEvent(attribute.Name.LocalName) is EventInfo handled)
            {
                handled.AddEventHandler(element, Delegate.CreateDelegate(handled.EventHandlerType, component, attribute.Value));
            }
            else if (type.GetProperty(attribute.Name.LocalName) is PropertyInfo property)
            {
                // Values are converted as plain text, so markup extensions such as
                // {StaticResource} or {Binding}, which the phone resolves, are not resolved here.
                property.SetValue(element, property.PropertyType.IsEnum ? Enum.Parse(property.PropertyType, attribute.Value)
                    : Convert.ChangeType(attribute.Value, property.PropertyType, CultureInfo.InvariantCulture));
            }
        }
        foreach (XElement child in xaml.Elements())
        {
            string ns = child.Name.NamespaceName;
            string name = (ns.StartsWith("clr-namespace:") ? ns.Substring(14).Split(';')[0] : "System.Windows.Controls") + "." + child.Name.LocalName;
            var created = (UIElement)Activator.CreateInstance(typeof(Xaml).Assembly.GetType(name) ?? component.GetType().Assembly.GetType(name));
            Fill(component, created, child);
            if (element is Panel panel)
            {
                panel.Children.Add(created);
            }
            else
            {
                ((UserControl)element).Content = created;
            }
        }
    }
}
