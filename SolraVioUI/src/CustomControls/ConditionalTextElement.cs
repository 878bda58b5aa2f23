/*
 * A text span that shows its own list of inlines only while its condition is satisfied. Markup
 * content goes into ConditionalInlines rather than Inlines. Three things trigger RebuildContent: a
 * change to that list, a new or removed condition, or a change in the condition's IsSatisfied
 * value. RebuildContent then clears Inlines and refills it from ConditionalInlines when the
 * condition is null or satisfied. The inlines and the condition are also registered as logical
 * children of the span.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Markup;
using SolraVio.UI.Conditions;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Collections;
using System.ComponentModel;

namespace SolraVio.UI.CustomControls
{
    /// <summary>
    /// Child elements written inside this element in XAML fill ConditionalInlines, not the Inlines
    /// actually rendered.
    /// </summary>
    [ContentProperty("ConditionalInlines")]
    internal class ConditionalTextElement : Span
    {
        public static readonly DependencyProperty ConditionProperty
            = DependencyProperty.Register("Condition",
                                          typeof(ConditionBase),
                                          typeof(ConditionalTextElement),
                                          new UIPropertyMetadata(null));

        public ConditionBase Condition
        {
            get { return (ConditionBase)GetValue(ConditionProperty); }
            set { SetValue(ConditionProperty, value); }
        }


        public static readonly DependencyProperty ConditionalInlinesProperty
            = DependencyProperty.Register("ConditionalInlines",
                                          typeof(ObservableCollection<Inline>),
                                          typeof(ConditionalTextElement),
                                          new UIPropertyMetadata(null));

        public ObservableCollection<Inline> ConditionalInlines
        {
            get { return (ObservableCollection<Inline>)GetValue(ConditionalInlinesProperty); }
        }


        #region Costruttori
        public ConditionalTextElement()
        {
            // A collection is created for each instance here, before the handler is attached, so
            // instances never share one list and every later add or remove is seen.
            SetValue(ConditionalInlinesProperty, new ObservableCollection<Inline>());
            ConditionalInlines.CollectionChanged += ConditionalInlinesChanged;
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            if (e.Property == ConditionProperty)
            {
                // The descriptor lets the span observe IsSatisfied on any ConditionBase without an
                // event of its own. The handler moves from the old condition to the new one, so a
                // replaced condition stops triggering rebuilds.
                DependencyPropertyDescriptor pd = DependencyPropertyDescriptor.FromProperty(ConditionBase.IsSatisfiedProperty, typeof(ConditionBase));

                if (e.OldValue != null)
                {
                    RemoveLogicalChild(e.OldValue);
                    pd.RemoveValueChanged(e.OldValue, OnConditionIsSatisfiedChanged);
                }
                if (e.NewValue != null)
                {
                    AddLogicalChild(e.NewValue);
                    pd.AddValueChanged(e.NewValue, OnConditionIsSatisfiedChanged);
                }
                // Rebuilding here makes a new or removed condition take effect immediately,
                // without waiting for IsSatisfied to change.
                RebuildContent();
            }
        }
        #endregion Costruttori

        /// <summary>
        /// The inlines and the condition are listed, so the condition inherits the DataContext too.
        /// </summary>
        protected override System.Collections.IEnumerator LogicalChildren
        {
            get
            {
                var children = new List<object>(this.ConditionalInlines);
                if (this.Condition != null)
                {
                    children.Add(this.Condition);
                }
                return children.GetEnumerator();
            }
        }

        private void ConditionalInlinesChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            // Only Add and Remove update the logical children, while the rebuild below runs for
            // every kind of change.
            if (args.Action == NotifyCollectionChangedAction.Add)
            {
                foreach (object item in args.NewItems)
                {
                    this.AddLogicalChild(item);
                }
            }
            else if (args.Action == NotifyCollectionChangedAction.Remove)
            {
                foreach (object item in args.OldItems)
                {
                    this.RemoveLogicalChild(item);
                }
            }

            this.RebuildContent();
        }

        private void OnConditionIsSatisfiedChanged(object sender, EventArgs args)
        {
            this.RebuildContent();
        }

        void RebuildContent()
        {
            // When called from a thread other than the span's own, the rebuild is posted to its
            // dispatcher and this call returns without touching Inlines.
            if (!CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action(RebuildContent));
                return;
            }

            this.Inlines.Clear();
            // A null condition counts as satisfied; with a condition whose IsSatisfied is false,
            // Inlines stays empty after the Clear above.
            if (this.Condition == null || Condition.IsSatisfied)
            {
                this.Inlines.AddRange(this.ConditionalInlines);
            }
        }
    }
}
