/*
 * Holds six independent boolean flags, each with a getter and setter that read or write its field
 * directly, with no validation, persistence or change notification. Every flag starts false.
 */
using System.Security.AccessControl;
using JalbeVex.Common.Services.Enums;
using Microsoft.Win32;

namespace JalbeVex.Common
{
    public sealed class ExcelDnaHelpSettings
    {
        private bool option1;
        private bool option2;
        private bool option3;
        private bool option4;
        private bool option5;
        private bool option6;

        /// <summary>
        /// Setting a flag does not affect the other flags, and each setter accepts any value,
        /// including the value the flag already has.
        /// </summary>
        public bool GetOption1() => this.option1;

        public void SetOption1(bool value) => this.option1 = value;

        public bool GetOption2() => this.option2;

        public void SetOption2(bool value) => this.option2 = value;

        public bool GetOption3() => this.option3;

        public void SetOption3(bool value) => this.option3 = value;

        public bool GetOption4() => this.option4;

        public void SetOption4(bool value) => this.option4 = value;

        public bool GetOption5() => this.option5;

        public void SetOption5(bool value) => this.option5 = value;

        public bool GetOption6() => this.option6;

        public void SetOption6(bool value) => this.option6 = value;
    }
}
