/*
 * ResourceManager that loads each culture's resources as a ResourceSetJSON through
 * ResourceUtilJSON and caches them in ResourceSets. It falls back to the base lookup if loading
 * yields null or create is false.
 */
using System;
using System.Text;
using System.Resources;
using System.Globalization;

namespace ZenroNex.Core {
    public class ResourceManagerJSON : ResourceManager {
	
	private System.Type type;
    public ResourceManagerJSON(Type t) : base(t) {
	this.type = t;
    }

    public string this[string k] {
	get {
	    return this.GetString(k);
	}
    }

    protected override System.Resources.ResourceSet InternalGetResourceSet(CultureInfo culture, bool create, bool parents) {
		// A cached set is returned even when create is false.
		if (this.ResourceSets.ContainsKey(culture)) {
		    return (ResourceSet) this.ResourceSets[culture];
		}
		
		if (create) {
		    ResourceSet resource_set = ResourceUtilJSON.load_resource_set<ResourceSetJSON>(this.type, culture);
		    if (resource_set != null) {
			this.ResourceSets.Add(culture, resource_set);
			return resource_set;
		    }
		}
		
		
		return base.InternalGetResourceSet(culture, create, parents);
	}
	
	
	}
}
