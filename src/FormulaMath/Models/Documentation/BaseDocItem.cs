/*
 * Adds to the base tree node a reference to the owning documentation project, set once at
 * construction and read by derived items through DocProject.
 */
namespace FormulaMath.Models.Documentation
{
    public class BaseDocItem : BaseDocObject
    {
        private readonly DocumentationProject _docProject;

        public BaseDocItem(long changeMonitorId, BaseDocObject parent, DocumentationProject docProject) : base(changeMonitorId, parent)
        {
            this._docProject = docProject;
        }

        public DocumentationProject DocProject
        {
            get
            {
                return this._docProject;
            }
        }
    }
}
