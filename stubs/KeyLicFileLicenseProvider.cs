// Stand-in for the maker's licensing library, which cannot be had. It grants a licence only to the
// types that the library's own controls list in licensedTypes and refuses every other request: no
// key, no licence file and no setting is accepted.
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace DalvoZa.Licensing
{
	public class KeyLicFileLicenseProvider : LicenseProvider
	{
		/// <summary>
		/// The types that are granted a licence, such as the inner parts that a licensed control
		/// creates itself.
		/// </summary>
		public static Dictionary<Type, object> licensedTypes = new Dictionary<Type, object>();

		public override License GetLicense(LicenseContext context, Type type, object instance, bool allowExceptions)
		{
			if (licensedTypes.ContainsKey(type))
				return new GrantedLicense(type.FullName);
			if (allowExceptions)
				throw new LicenseException(type, instance);
			return null;
		}

		class GrantedLicense : License
		{
			string licenseKey;

			public GrantedLicense(string licenseKey)
			{
				this.licenseKey = licenseKey;
			}

			public override string LicenseKey { get { return licenseKey; } }

			public override void Dispose()
			{
			}
		}
	}
}
