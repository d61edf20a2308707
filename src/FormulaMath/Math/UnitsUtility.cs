/*
 * Defines a holder for the outcome of a unit check on a formula, and the enum of outcome kinds it
 * reports; neither type computes anything itself.
 */
using System;
using Excel = Microsoft.Office.Interop.Excel;

namespace FormulaMath.Math
{
    internal sealed class UnitsUtility
    {
        public UnitsUtility()
        {
        }

        public sealed class UnitCheckResult
        {
            private string detail;

            private ResultTypes resultType;

            private readonly string formula;

            private readonly string unit;

            /// <summary>
            /// Only the result kind is a property; detail, formula and unit are read through Get
            /// methods, and none of the four can be set from outside.
            /// </summary>
            public ResultTypes ResultType
            {
                get
                {
                    return resultType;
                }
            }

            public string GetDetail()
            {
                return detail;
            }

            public string GetFormula()
            {
                return formula;
            }

            public string GetUnit()
            {
                return unit;
            }
        }

        /// <summary>
        /// Ok is the single passing value; the remaining six members are the other outcomes a check
        /// can report.
        /// </summary>
        public enum ResultTypes
        {
            Ok,
            UnknownUnit,
            InvalidFormula,
            WrongResultUnits,
            MismatchedUnitsInFormula,
            NonUnitNumbersInFormula,
            MissingUnit
        }
    }
}
