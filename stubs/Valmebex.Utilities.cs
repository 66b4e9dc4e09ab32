// Stand-in for the maker's utility library (Valmebex.Utilities): a resource manager over an assembly's resources.
using System.Reflection;
using System.Resources;

namespace Valmebex.Utilities
{
	public class ResourceManagerEx : ResourceManager
	{
		public ResourceManagerEx(string a_strBaseName, Assembly a_objAssembly) : base(a_strBaseName, a_objAssembly) { }
	}
}
