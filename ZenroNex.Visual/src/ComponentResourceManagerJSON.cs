using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Resources;

using ZenroNex.Core;

namespace ZenroNex.Visual {
  /// <summary>
  /// Applies designer layout data (text, location, size, tab index and other properties) from a
  /// type's JSON resource, read through ComponentResourceSetJSON.
  /// </summary>
  public class ComponentResourceManagerJSON:ResourceManagerJSON {
    private Type type;
    private Dictionary<string,ResourceSet> sets=new Dictionary<string,ResourceSet>();

    public ComponentResourceManagerJSON(Type t):base(t) {
      type=t;
    }

    private ResourceSet load_set(CultureInfo culture) {
      ResourceSet s;

      if (!sets.TryGetValue(culture.Name,out s)) {
        s=ResourceUtilJSON.load_resource_set<ComponentResourceSetJSON>(type,culture);
        sets[culture.Name]=s;
      }
      return s;
    }

    protected override ResourceSet InternalGetResourceSet(CultureInfo culture,bool create,bool parents) {
      ResourceSet s=load_set(culture);
      return (s!=null)?s:base.InternalGetResourceSet(culture,create,parents);
    }

    /// <summary>
    /// Sets each property named under objectName ("$this" for the component itself), the neutral
    /// data first, so a culture's own data overrides it. Keys naming no writable property (Items,
    /// ToolTip) are left to the caller; names match in any case, and a string is converted to the
    /// property's type.
    /// </summary>
    public void ApplyResources(object value,string objectName) {
      List<ResourceSet> chain=new List<ResourceSet>();

      for (CultureInfo c=CultureInfo.CurrentUICulture;;c=c.Parent) {
        ResourceSet s=load_set(c);
        if (s!=null) {
          chain.Insert(0,s);
        }
        if (c.Equals(CultureInfo.InvariantCulture)) {
          break;
        }
      }

      string prefix=objectName+".";
      PropertyDescriptorCollection properties=TypeDescriptor.GetProperties(value);

      foreach (ResourceSet s in chain) {
        foreach (DictionaryEntry e in s) {
          string key=(string)e.Key;
          if (!key.StartsWith(prefix,StringComparison.Ordinal)) {
            continue;
          }

          PropertyDescriptor p=properties.Find(key.Substring(prefix.Length),true);
          if (p==null||p.IsReadOnly) {
            continue;
          }

          object v=e.Value;
          if (v is string&&p.PropertyType!=typeof(string)) {
            v=p.Converter.ConvertFromInvariantString((string)v);
          }
          p.SetValue(value,v);
        }
      }
    }
  }
}
