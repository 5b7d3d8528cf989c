// Stand-in for Microsoft.Xaml.Behaviors.Wpf's Interaction.Triggers attached collection and its XAML namespace.
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/xaml/behaviors", "Microsoft.Xaml.Behaviors")]

namespace Microsoft.Xaml.Behaviors;

public static class Interaction
{
    // 集合作为元素的依赖属性值，元素成为它的继承上下文，动作上的绑定因此能用元素的 DataContext 和名称
    private static readonly DependencyProperty TriggersProperty = DependencyProperty.RegisterAttached(
        "ShadowTriggers", typeof(TriggerCollection), typeof(Interaction), new PropertyMetadata(null));

    public static TriggerCollection GetTriggers(DependencyObject obj)
    {
        var triggers = (TriggerCollection)obj.GetValue(TriggersProperty);
        if (triggers == null)
        {
            triggers = new TriggerCollection();
            obj.SetValue(TriggersProperty, triggers);
            triggers.Attach(obj);
        }

        return triggers;
    }
}

/// <summary>一个元素的触发器，加入时挂到该元素上</summary>
public sealed class TriggerCollection : FreezableCollection<TriggerBase>
{
    private DependencyObject? _associatedObject;

    public TriggerCollection()
    {
        ((INotifyCollectionChanged)this).CollectionChanged += OnCollectionChanged;
    }

    internal void Attach(DependencyObject obj)
    {
        _associatedObject = obj;
        foreach (var trigger in this) trigger.Attach(obj);
    }

    /// <summary>
    /// Only additions are handled: a removed trigger stays attached here, while the library
    /// detaches triggers taken out of the collection.
    /// </summary>
    private void OnCollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        if (_associatedObject == null) return;

        if (e.NewItems != null)
        {
            foreach (TriggerBase trigger in e.NewItems) trigger.Attach(_associatedObject);
        }
    }

    protected override Freezable CreateInstanceCore() => new TriggerCollection();
}
