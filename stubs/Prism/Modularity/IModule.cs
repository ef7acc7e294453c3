// Stand-in for Prism 6 (Prism.Modularity): a module the module manager initialises.
namespace Prism.Modularity
{
    public interface IModule
    {
        void Initialize();
    }
}
