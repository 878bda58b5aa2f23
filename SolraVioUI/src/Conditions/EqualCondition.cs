/*
 * Satisfied when there are at least two values and all of them equal the first. Values are
 * compared with object.Equals, and null matches only null.
 */
namespace SolraVio.UI.Conditions
{
    public class EqualCondition : ConditionBase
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
                    return values[1] == null;
                }
                else
                {
                    // Equals on boxed numbers also compares type, so 5 and 5L are not equal.
                    return values[0].Equals(values[1]);
                }
            }
            else
            {
                // For [1, 1, 2] the check fails at i = 2 and returns false.
                for (var i = 1; i < values.Length; i++)
                {
                    if (values[0] == null)
                    {
                        if (values[i] != null) return false;
                    }
                    else if (!values[0].Equals(values[i])) return false;
                }
                return true;
            }
        }
    }
}
