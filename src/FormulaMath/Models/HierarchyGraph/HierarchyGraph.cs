// The documentation model files import this namespace; none of its types is used by them.
namespace FormulaMath.Models.HierarchyGraph
{
}
