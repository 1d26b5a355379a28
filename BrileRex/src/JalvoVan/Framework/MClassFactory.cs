/*
 * Maps the tag names used in screen markup to types in the executing assembly and creates
 * instances by name through reflection. The static constructor registers the built-in controls,
 * and SetClass can register more. CreateInstance logs and returns null both for an unregistered
 * name and for a failed construction, so callers must handle null.
 */
using System;
using System.Windows.Forms;
using System.Reflection;

namespace JalvoVan.Framework
{
	//========================================================================================
	// MClassFactory
	//========================================================================================
	public class MClassFactory
	{
		static HashMap<String, Type> mClasses;

		static MClassFactory()
		{
			mClasses = new HashMap<String, Type>();

			Assembly assembly = Assembly.GetExecutingAssembly();

			// Assembly.GetType returns null for a type name it cannot find, and such an entry is
			// then reported as unknown by CreateInstance.
			SetClass("xforms.group", assembly.GetType("JalvoVan.Framework.XFormsGroup"));
			SetClass("xforms.iviewer", assembly.GetType("JalvoVan.Framework.XFormsWindow"));

			SetClass("xforms.caption", assembly.GetType("JalvoVan.Framework.XFormsCaption"));
			SetClass("xforms.button", assembly.GetType("JalvoVan.Framework.XFormsButton"));
			SetClass("xforms.input", assembly.GetType("JalvoVan.Framework.XFormsInput"));
			SetClass("xforms.checkbox", assembly.GetType("JalvoVan.Framework.XFormsCheckBox"));
			SetClass("xforms.radio", assembly.GetType("JalvoVan.Framework.XFormsRadio"));
			SetClass("xforms.img", assembly.GetType("JalvoVan.Framework.XFormsImg"));
			SetClass("xforms.repeat", assembly.GetType("JalvoVan.Framework.XFormsRepeat"));
			// The plus sign is reflection's syntax for a nested type, here Item declared inside
			// XFormsRepeat.
			SetClass("xforms.item", assembly.GetType("JalvoVan.Framework.XFormsRepeat+Item"));
		}

		public static void SetClass(String name, Type c)
		{
			mClasses.put(name, c);
		}

		public static Type GetClass(String name)
		{
			return mClasses.get(name);
		}

		public static Object CreateInstance(String name)
		{
			Type c = GetClass(name);
			if (c == null)
			{
				MUtils.WriteLog("MClassFactory::CreateInstance", "Unknown class '" + name + "'");
				return null;
			}
			try
			{
                // The type needs a public parameterless constructor; a missing one, or an
                // exception thrown while constructing, lands in the catch below.
                return c.Assembly.CreateInstance(c.FullName);
			}
			catch (Exception)
			{
				MUtils.WriteLog("MClassFactory::CreateInstance", "Create instance failed '" + name + "'");
			}

			return null;
		}
	}
}
