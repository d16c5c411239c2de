/*
 * Lets designer code that names System.ComponentModel.ComponentResourceManager build the
 * JSON-backed manager instead.
 */
using System;
using ZenroNex.Visual;

namespace System.ComponentModel
{
	public class ComponentResourceManager : ComponentResourceManagerJSON
	{
		public ComponentResourceManager(Type t)
        :   base( t ) {}
	}
}
