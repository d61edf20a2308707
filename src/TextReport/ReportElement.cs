/*
 * Abstract report node holding a level that can only be set and a title that can only be read.
 */
namespace TextReport
{
    internal abstract class ReportElement : ReportNode
    {
        private int level;
        private string title;

        public int Level
        {
            set
            {
                level = value;
            }
        }

        public string Title
        {
            get
            {
                return title;
            }
        }
    }
}
