/*
 * Satisfied when there are at least two values and no two of them are equal, counting two nulls as
 * equal.
 */
using System;

namespace SolraVio.UI.Conditions
{
    public class NotEqualCondition : ConditionBase
    {
        protected override bool CheckIsSatisfied(object[] values)
        {
            if (values.Length == 0 || values.Length == 1)
            {
                return false;
            }
            if (values.Length == 2)
            {
                if (values[0] == null)
                {
                    return values[1] != null;
                }
                else
                {
                    return !values[0].Equals(values[1]);
                }
            }
            else
            {
                // Every pair is compared, so [1, 2, 1] fails on the pair at positions 0 and 2 even
                // though neighbours differ; the work grows with the square of the count.
                for (var i = 0; i < values.Length; i++)
                {
                    for (var j = i+1; j < values.Length; j++)
                    {
                        if (values[i] == null)
                        {
                            if (values[j] == null) return false;
                        }
                        else if (values[i].Equals(values[j])) return false;
                    }
                }
                return true;
            }
        }
    }
}
