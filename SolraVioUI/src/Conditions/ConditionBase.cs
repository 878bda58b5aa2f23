/*
 * Base for conditions declared in XAML that compute a bool from a list of child ValueSource
 * elements. The constructor creates the ValueSources collection and subscribes to its changes.
 * Each added source becomes a logical child and has its Value watched, so the condition's
 * inherited DataContext reaches it. Any add, remove or Value change calls UpdateIsSatisfied, which
 * collects the current values in collection order, passes them to the subclass's CheckIsSatisfied
 * and stores the result in IsSatisfied, a dependency property that bindings and triggers can read.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Markup;

namespace SolraVio.UI.Conditions
{
    /// <summary>
    /// ValueSource elements written directly inside a condition in XAML are added to ValueSources.
    /// </summary>
    [ContentProperty("ValueSources")]
    public abstract class ConditionBase : FrameworkElement
    {
        public static readonly DependencyProperty ValueSourcesProperty =
            DependencyProperty.Register("ValueSources", typeof(ObservableCollection<ValueSource>),
                                        typeof(ConditionBase), new UIPropertyMetadata(null));

        public static readonly DependencyProperty IsSatisfiedProperty =
            DependencyProperty.Register("IsSatisfied", typeof(bool),
                                        typeof(ConditionBase), new UIPropertyMetadata(false));

        protected ConditionBase()
        {
            var coll = new ObservableCollection<ValueSource>();
            // The handler is attached before the collection is assigned, so every item added
            // afterwards, including those from XAML, gets hooked; the collection starts empty, so
            // no earlier item is missed.
            coll.CollectionChanged+=ValueSourcesCollectionChanged;
            
            ValueSources = coll;
        }

        public bool IsSatisfied
        {
            get { return (bool)GetValue(IsSatisfiedProperty); }
            private set { SetValue(IsSatisfiedProperty, value); }
        }

        public ObservableCollection<ValueSource> ValueSources
        {
            get { return (ObservableCollection<ValueSource>) GetValue(ValueSourcesProperty); }
            private set { SetValue(ValueSourcesProperty, value); }
        }

        /// <summary>
        /// The value sources are listed, so they inherit this condition's DataContext.
        /// </summary>
        protected override System.Collections.IEnumerator LogicalChildren
        {
            get { return ValueSources.GetEnumerator(); }
        }

        protected abstract bool CheckIsSatisfied(object[] values);

        protected void UpdateIsSatisfied()
        {
            // For sources holding 5, null and "a", values is [5, null, "a"]; an empty collection
            // gives an empty array, which subclasses must handle.
            var values = ValueSources.Select(item => item.Value).ToArray();
            IsSatisfied = CheckIsSatisfied(values);
        }

        private void ValueSourcesCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Only Add and Remove are handled. Each added item becomes a logical child and has its
            // Value watched, and Remove undoes both for the old items before re-evaluating.
            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add)
            {
                var descriptor =  DependencyPropertyDescriptor.FromProperty(ValueSource.ValueProperty, typeof(ValueSource));
                foreach (ValueSource item in e.NewItems)
                {
                    AddLogicalChild(item);
                    descriptor.AddValueChanged(item, OnValueSourceValueChanged);
                }

                UpdateIsSatisfied();
            }
            else if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Remove)
            {
                var descriptor = DependencyPropertyDescriptor.FromProperty(ValueSource.ValueProperty, typeof(ValueSource));
                foreach (ValueSource item in e.OldItems)
                {
                    RemoveLogicalChild(item);
                    descriptor.RemoveValueChanged(item, OnValueSourceValueChanged);
                }

                UpdateIsSatisfied();
            }
        }

        private void OnValueSourceValueChanged(object sender, System.EventArgs args)
        {
            UpdateIsSatisfied();
        }
    }
}
