namespace WordAddinCommon.Runtime {
	using System;
	using System.Reflection;
	using System.Runtime.CompilerServices;

	internal class DelegateFieldBinder {

		// Methods
		[MethodImpl(MethodImplOptions.NoInlining)]
		public DelegateFieldBinder() {
			eIQAJ3BrGWBNhiB9AM.edJcH9OrQ64WNrbZRf.hFSOIM8zUGqKQ();
		}
		
		[MethodImpl(MethodImplOptions.NoInlining)]
		static DelegateFieldBinder() {
			eIQAJ3BrGWBNhiB9AM.edJcH9OrQ64WNrbZRf.hFSOIM8zUGqKQ();
			DelegateFieldBinder.manifestModule = typeof(DelegateFieldBinder).Assembly.ManifestModule;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void BindDelegateFields(int typemdt) {
			// typemdt is a TypeDef row number, so row 5 resolves token 0x02000005.
			Type t1 = DelegateFieldBinder.manifestModule.ResolveType(0x2000000 + typemdt);
			FieldInfo[] fields = t1.GetFields();
			foreach (FieldInfo field in fields) {
				// Field tokens carry 0x04000000, so adding 0x06000000 yields a 0x0A000000
				// MemberRef token with the field's row.
				MethodInfo method = (MethodInfo)DelegateFieldBinder.manifestModule.ResolveMethod(field.MetadataToken + 0x6000000);
				// The null target means each field must be static.
				field.SetValue(null, (MulticastDelegate)Delegate.CreateDelegate(t1, method));
			}
			
		}
		
		
		// Nested Types
		internal delegate void ObjectHandler(object o);

		// Fields
		internal static Module manifestModule;
	}
}
