/*
 * Condition driven by a text expression: setting Expression parses it into a
 * ConditionExpressionEvaluator, and an empty or null expression leaves no evaluator at all.
 */
using System.Windows;

namespace SolraVio.UI.Conditions
{
    class ConditionExpression : ConditionBase
    {
        public static readonly DependencyProperty ExpressionProperty = 
            DependencyProperty.Register("Expression", typeof (string), typeof (ConditionBase), new UIPropertyMetadata(""));

        private ConditionExpressionEvaluator _evaluator;

        public ConditionExpression() { }

        public string Expression
        {
            get { return (string)GetValue(ExpressionProperty); }
            set { SetValue(ExpressionProperty, value); }
        }

        protected override bool CheckIsSatisfied(object[] values)
        {
            // With no evaluator the condition counts as satisfied.
            return _evaluator == null || _evaluator.IsSatisfied(values);
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            if (e.Property == ExpressionProperty)
            {
                var expr = e.NewValue as string;
                // A parse error is thrown as ArgumentException from the evaluator's constructor,
                // which leaves _evaluator unchanged.
                if (!string.IsNullOrEmpty(expr))
                {
                    _evaluator = new ConditionExpressionEvaluator(expr);
                }
                else
                {
                    _evaluator = null;
                }
                // The values may be unchanged while the rule changed, so the condition is
                // re-evaluated here.
                UpdateIsSatisfied();
            }
        }
    }
}
