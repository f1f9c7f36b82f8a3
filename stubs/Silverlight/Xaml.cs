// Stands in for Silverlight's XAML parser (System.Windows.Markup): object elements, attributes,
// property elements, content properties, x:Name, event attributes and {TemplateBinding}; a dictionary keys its
// styles by TargetType. Leaves out other markup extensions ({Binding}, {StaticResource}), text content, x:Key,
// x:Uid and compiled XAML.
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows.Controls;
using System.Windows.Media;
using System.Xml.Linq;

namespace System.Windows.Markup
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ContentPropertyAttribute : Attribute
    {
        public ContentPropertyAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }

    public static class XamlReader
    {
        // clr-namespace without an assembly means the caller's assembly.
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static object Load(string xaml)
        {
            return XamlLoader.Create(XElement.Parse(xaml), new XamlLoader.Context(Assembly.GetCallingAssembly(), null, null), null, null);
        }
    }

    internal static class XamlLoader
    {
        private const string Presentation = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";
        private const string XamlNamespace = "http://schemas.microsoft.com/winfx/2006/xaml";
        private const string Component = ";component/";

        private static Dictionary<string, Type> _presentationTypes;

        internal class Context
        {
            internal Context(Assembly assembly, Dictionary<string, object> scope, DependencyObject templatedParent)
            {
                Assembly = assembly;
                Scope = scope ?? new Dictionary<string, object>();
                TemplatedParent = templatedParent;
            }

            internal Assembly Assembly;
            internal Dictionary<string, object> Scope;
            internal DependencyObject TemplatedParent;
            internal object Root;
        }

        // "/Assembly;component/path": the XAML embedded in that assembly under that path.
        internal static void LoadComponent(object component, Uri resourceLocator)
        {
            var path = resourceLocator.OriginalString.TrimStart('/');
            var split = path.IndexOf(Component, StringComparison.OrdinalIgnoreCase);
            var assembly = FindAssembly(path.Substring(0, split));
            var xaml = Read(assembly, path.Substring(split + Component.Length));
            if (xaml == null)
                throw new ArgumentException("No XAML at " + resourceLocator, "resourceLocator");
            Create(xaml, new Context(assembly, null, null), component, null);
        }

        internal static ResourceDictionary LoadTheme(Assembly assembly)
        {
            var xaml = Read(assembly, "themes/generic.xaml");
            return xaml == null ? null : (ResourceDictionary)Create(xaml, new Context(assembly, null, null), null, null);
        }

        internal static object Build(XElement xaml, Assembly assembly, DependencyObject templatedParent, Dictionary<string, object> scope)
        {
            return Create(xaml, new Context(assembly, scope, templatedParent), null, null);
        }

        private static Assembly FindAssembly(string name)
        {
            return AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == name) ?? Assembly.Load(name);
        }

        private static XElement Read(Assembly assembly, string path)
        {
            var name = assembly.GetManifestResourceNames().FirstOrDefault(n => string.Equals(n.Replace('\\', '/'), path, StringComparison.OrdinalIgnoreCase));
            if (name == null)
                return null;
            using (var stream = assembly.GetManifestResourceStream(name))
                return XElement.Load(stream);
        }

        internal static object Create(XElement xaml, Context context, object instance, Type styleTarget)
        {
            var type = instance != null ? instance.GetType() : ResolveType(xaml.Name, context);
            var target = instance ?? Activator.CreateInstance(type);
            if (context.Root == null)
                context.Root = target;
            var element = target as FrameworkElement;
            if (element != null)
            {
                element.NameScope = context.Scope;
                if (context.TemplatedParent != null)
                    element.TemplatedParent = context.TemplatedParent;
            }
            foreach (var attribute in xaml.Attributes().Where(a => !a.IsNamespaceDeclaration))
                SetAttribute(target, attribute, xaml, context, styleTarget);
            var template = target as FrameworkTemplate;
            if (template != null)
            {
                template.Content = xaml.Elements().FirstOrDefault();
                template.Assembly = context.Assembly;
                return target;
            }
            if (target is Style)
                styleTarget = ((Style)target).TargetType;
            foreach (var propertyElement in xaml.Elements().Where(e => e.Name.LocalName.Contains('.')))
            {
                var name = propertyElement.Name.LocalName;
                var owner = ResolveType(propertyElement.Name.Namespace + name.Substring(0, name.IndexOf('.')), context);
                var property = name.Substring(name.IndexOf('.') + 1);
                if (owner.IsInstanceOfType(target))
                    Fill(target, property, propertyElement.Elements(), context, styleTarget);
                else
                    Fill(owner.GetMethod("Get" + property).Invoke(null, new[] { target }), null, propertyElement.Elements(), context, styleTarget);
            }
            var content = xaml.Elements().Where(e => !e.Name.LocalName.Contains('.')).ToList();
            if (content.Count > 0)
            {
                var contentProperty = type.GetCustomAttributes(typeof(ContentPropertyAttribute), true).Cast<ContentPropertyAttribute>().FirstOrDefault();
                Fill(target, contentProperty == null ? null : contentProperty.Name, content, context, styleTarget);
            }
            return target;
        }

        // Adds each element to the property's collection or dictionary, else sets the property to it.
        private static void Fill(object target, string property, IEnumerable<XElement> elements, Context context, Type styleTarget)
        {
            var current = property == null ? target : GetMember(target, property);
            foreach (var xaml in elements)
            {
                var value = Create(xaml, context, null, styleTarget);
                if (current is IDictionary)
                    ((IDictionary)current).Add(((Style)value).TargetType, value);
                else if (current is IList && !(value is IList))
                    ((IList)current).Add(value);
                else
                    SetMember(target, property, value);
            }
        }

        private static void SetAttribute(object target, XAttribute attribute, XElement xaml, Context context, Type styleTarget)
        {
            var name = attribute.Name.LocalName;
            if (attribute.Name.NamespaceName == XamlNamespace)
            {
                if (name == "Name")
                {
                    context.Scope[attribute.Value] = target;
                    SetMember(target, "Name", attribute.Value);
                }
                return;
            }
            if (name.Contains('.'))
            {
                var ns = attribute.Name.Namespace == XNamespace.None ? xaml.GetDefaultNamespace() : attribute.Name.Namespace;
                var owner = ResolveType(ns + name.Substring(0, name.IndexOf('.')), context);
                var setter = owner.GetMethod("Set" + name.Substring(name.IndexOf('.') + 1), BindingFlags.Public | BindingFlags.Static);
                setter.Invoke(null, new[] { target, Convert(attribute.Value, setter.GetParameters()[1].ParameterType, xaml, context, styleTarget) });
                return;
            }
            var ev = target.GetType().GetEvent(name);
            if (ev != null)
            {
                // Event attributes are wired to a method on the root object for any load,
                // XamlReader.Load included, whereas Silverlight's XamlReader.Load refuses XAML
                // that holds event attributes.
                var method = context.Root.GetType().GetMethod(attribute.Value, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                ev.AddEventHandler(target, Delegate.CreateDelegate(ev.EventHandlerType, context.Root, method));
                return;
            }
            var value = attribute.Value.Trim();
            if (value.StartsWith("{TemplateBinding "))
            {
                TemplateBind(target, name, value.Substring(17).TrimEnd('}').Trim(), context.TemplatedParent);
                return;
            }
            var property = FindProperty(target.GetType(), name);
            var dp = property == null ? DependencyProperty.Find(target.GetType(), name) : null;
            // An attribute that names neither a public property nor a dependency property fails
            // here with a NullReferenceException, not Silverlight's XamlParseException.
            SetMember(target, name, Convert(attribute.Value, property != null ? property.PropertyType : dp.PropertyType, xaml, context, styleTarget));
        }

        // {TemplateBinding P}: the target stays equal to the templated parent's P.
        private static void TemplateBind(object target, string property, string sourceName, DependencyObject templatedParent)
        {
            var source = DependencyProperty.Find(templatedParent.GetType(), sourceName);
            SetMember(target, property, templatedParent.GetValue(source));
            templatedParent.ValueChanged += changed =>
            {
                if (changed == source)
                    SetMember(target, property, templatedParent.GetValue(source));
            };
        }

        private static PropertyInfo FindProperty(Type type, string name)
        {
            return type.GetProperties(BindingFlags.Public | BindingFlags.Instance).FirstOrDefault(p => p.Name == name);
        }

        internal static object GetMember(object target, string name)
        {
            var property = FindProperty(target.GetType(), name);
            if (property != null)
                return property.GetValue(target);
            return ((DependencyObject)target).GetValue(DependencyProperty.Find(target.GetType(), name));
        }

        internal static void SetMember(object target, string name, object value)
        {
            var property = FindProperty(target.GetType(), name);
            if (property != null && property.SetMethod != null && property.SetMethod.IsPublic)
                property.SetValue(target, value);
            else
                ((DependencyObject)target).SetValue(DependencyProperty.Find(target.GetType(), name), value);
        }

        private static Type ResolveType(XName name, Context context)
        {
            var ns = name.NamespaceName;
            if (ns == Presentation)
            {
                if (_presentationTypes == null)
                    _presentationTypes = typeof(XamlLoader).Assembly.GetExportedTypes()
                        .Where(t => t.Namespace.StartsWith("System.Windows")).GroupBy(t => t.Name).ToDictionary(g => g.Key, g => g.First());
                // A tag that names no type in the stub's System.Windows namespaces throws
                // KeyNotFoundException here, while Silverlight raises XamlParseException.
                return _presentationTypes[name.LocalName];
            }
            if (!ns.StartsWith("clr-namespace:"))
                throw new ArgumentException("Unknown XAML namespace " + ns);
            var parts = ns.Substring(14).Split(';');
            var assembly = parts.Length > 1 ? FindAssembly(parts[1].Trim().Substring(9)) : context.Assembly;
            return assembly.GetType(parts[0] + "." + name.LocalName, true);
        }

        // Attribute text to the property's type.
        private static object Convert(string text, Type type, XElement xaml, Context context, Type styleTarget)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            if (type == typeof(string) || type == typeof(object))
                return text;
            if (type.IsEnum)
                return Enum.Parse(type, text, true);
            if (type.IsPrimitive)
                return System.Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
            // Only one number, used for all four sides, is read; Silverlight's XAML also takes two
            // or four comma-separated values, which this parse does not split into sides.
            if (type == typeof(Thickness))
                return new Thickness(double.Parse(text, CultureInfo.InvariantCulture));
            // Only exact "Auto", "*" and a plain number are handled; a weighted star such as "2*"
            // fails in double.Parse, though Silverlight reads it as a star length of 2.
            if (type == typeof(GridLength))
                return text == "Auto" ? GridLength.Auto
                    : text == "*" ? new GridLength(1, GridUnitType.Star)
                    : new GridLength(double.Parse(text, CultureInfo.InvariantCulture));
            // Any text, even one that names no color, becomes a SolidColorBrush holding that text;
            // Silverlight parses it into a Color and rejects an unknown name.
            if (typeof(Brush).IsAssignableFrom(type))
                return new SolidColorBrush(text);
            if (type == typeof(Type))
            {
                var colon = text.IndexOf(':');
                var ns = colon < 0 ? xaml.GetDefaultNamespace() : xaml.GetNamespaceOfPrefix(text.Substring(0, colon));
                return ResolveType(ns + text.Substring(colon + 1), context);
            }
            if (type == typeof(DependencyProperty))
                return DependencyProperty.Find(styleTarget, text);
            if (type.GetCustomAttributes(typeof(TypeConverterAttribute), true).Any())
                return TypeDescriptor.GetConverter(type).ConvertFromInvariantString(text);
            return Activator.CreateInstance(type, text);
        }
    }
}
