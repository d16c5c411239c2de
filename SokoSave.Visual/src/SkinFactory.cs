using System;

using ZenroNex.Core;

namespace SokoSave.Visual
{
/// <summary>
/// Makes skins from picture sheets and holds the skin the program draws its puzzles with.
/// </summary>
public static class SkinFactory {
	private static Skin _shared_skin = null;

	/// <summary>
	/// The program-wide skin; until one is set, the skin of VisualOptions.skin, or the built-in
	/// skin when that does not load. A shared skin is not disposed by those it is lent to.
	/// </summary>
	public static Skin shared_skin {
		get {
			if(_shared_skin == null) {
				try {
					shared_skin = vend(VisualOptions.skin);
				}
				catch(Exception e) {
					Logger.report(e);
					shared_skin = new SkinBuiltin();
				}
			}
			return _shared_skin;
		}
		set {
			SkinBase s = value as SkinBase;
			if(s != null) { s.shared = true; }
			_shared_skin = value;
		}
	}

	/// <summary>
	/// Throws SkinCommon.Exception, or the error of loading the sheet, when it can't be used.
	/// </summary>
	public static Skin vend(VirtualPath path) {
		return (path == null ? (Skin) new SkinBuiltin() : new SkinCommon(path));
	}
}}
