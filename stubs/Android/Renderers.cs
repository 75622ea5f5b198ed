// Stand-in for Xamarin.Forms' Android renderers: a renderer is given its element, builds its
// native control and follows the element's property changes, as on a device.
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    public static class ColorExtensions
    {
        public static global::Android.Graphics.Color ToAndroid(this Color color) =>
            new global::Android.Graphics.Color(((int)(color.A * 255) << 24) | ((int)(color.R * 255) << 16) | ((int)(color.G * 255) << 8) | (int)(color.B * 255));
    }

    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement)
        {
            OldElement = oldElement;
            NewElement = newElement;
        }

        public TElement OldElement { get; }
        public TElement NewElement { get; }
    }

    public interface IVisualElementRenderer
    {
        VisualElement Element { get; }
        object NativeView { get; }
        void SetElement(VisualElement element);
    }

    /// <summary>The renderer of an element with a native control of type TNative.</summary>
    public abstract class ViewRenderer<TElement, TNative> : IVisualElementRenderer, IDisposable
        where TElement : VisualElement where TNative : class, new()
    {
        protected ViewRenderer(global::Android.Content.Context context) => Context = context;

        public TElement Element { get; private set; }
        public TNative Control { get; private set; }
        protected global::Android.Content.Context Context { get; }
        protected global::Android.Content.Res.Resources Resources => Context.Resources;
        VisualElement IVisualElementRenderer.Element => Element;
        object IVisualElementRenderer.NativeView => Control;

        public void SetElement(VisualElement element)
        {
            var old = Element;
            if (old != null) old.PropertyChanged -= OnPropertyChanged;
            Element = (TElement)element;
            if (Element != null) Element.PropertyChanged += OnPropertyChanged;
            if (Control == null) Control = new TNative();
            OnElementChanged(new ElementChangedEventArgs<TElement>(old, Element));
        }

        private void OnPropertyChanged(object sender, PropertyChangedEventArgs e) => OnElementPropertyChanged(sender, e);

        protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e)
        {
        }

        protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }

        public void Dispose() => Dispose(true);

        protected virtual void Dispose(bool disposing)
        {
            if (disposing) SetElement(null);
        }
    }

    public class EntryRenderer : ViewRenderer<Entry, global::Android.Widget.EditText>
    {
        public EntryRenderer(global::Android.Content.Context context) : base(context)
        {
        }
    }

    public class EditorRenderer : ViewRenderer<Editor, global::Android.Widget.EditText>
    {
        public EditorRenderer(global::Android.Content.Context context) : base(context)
        {
        }
    }

    public static class Platform
    {
        private static readonly ConditionalWeakTable<VisualElement, IVisualElementRenderer> Renderers = new ConditionalWeakTable<VisualElement, IVisualElementRenderer>();

        /// <summary>
        /// The renderer exported for the element's type, made and given the element on first
        /// use; null where none is exported.
        /// </summary>
        public static IVisualElementRenderer GetRenderer(VisualElement element)
        {
            if (Renderers.TryGetValue(element, out var renderer)) return renderer;
            var type = Registrar.Registered.GetHandlerType(element.GetType());
            if (type == null || !typeof(IVisualElementRenderer).IsAssignableFrom(type)) return null;
            renderer = (IVisualElementRenderer)Activator.CreateInstance(type, HeadlessPlatform.Activity ?? new global::Android.Content.Context());
            Renderers.Add(element, renderer);
            renderer.SetElement(element);
            return renderer;
        }
    }
}

namespace Xamarin.Forms.Platform.Android.FastRenderers
{
    /// <summary>A fast renderer is its own native button.</summary>
    public class ButtonRenderer : global::Android.Widget.Button, IVisualElementRenderer, IDisposable
    {
        public ButtonRenderer(global::Android.Content.Context context) => Context = context;

        public Button Element { get; private set; }
        protected global::Android.Widget.Button Control => this;
        protected global::Android.Content.Context Context { get; }
        VisualElement IVisualElementRenderer.Element => Element;
        object IVisualElementRenderer.NativeView => this;

        public void SetElement(VisualElement element)
        {
            var old = Element;
            if (old != null) old.PropertyChanged -= OnPropertyChanged;
            Element = (Button)element;
            if (Element != null) Element.PropertyChanged += OnPropertyChanged;
            OnElementChanged(new ElementChangedEventArgs<Button>(old, Element));
        }

        private void OnPropertyChanged(object sender, PropertyChangedEventArgs e) => OnElementPropertyChanged(sender, e);

        protected virtual void OnElementChanged(ElementChangedEventArgs<Button> e)
        {
        }

        protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }

        public void Dispose() => Dispose(true);

        protected virtual void Dispose(bool disposing)
        {
            if (disposing) SetElement(null);
        }
    }
}
