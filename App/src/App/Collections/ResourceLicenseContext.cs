/*
 * Supplies saved license keys to the component licensing system from a serialized license table,
 * loading it at most once per instance. On the first GetSavedLicenseKey call it tries a
 * `.licenses` manifest resource in the entry assembly, or in the first loaded assembly that has
 * one. Otherwise it reads the application's configured license file, resolved against the
 * application base. LoadLicenses deserializes the stream and keeps the table only if its leading
 * key matches the upper-cased file name. Later calls only look up the cached Licenses table.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Data.Common;
using System.Security;
using System.Windows.Forms;
using System.Drawing.Design;

namespace App.Collections {
	sealed class ResourceLicenseContext : LicenseContext {
		/// <summary>
		/// Maps assembly-qualified type names to saved key strings. It is null until the first
		/// lookup and non-null afterwards, so loading is attempted only once per instance.
		/// </summary>
		internal Hashtable Licenses;
		public override string GetSavedLicenseKey(Type type, System.Reflection.Assembly resourceAssembly) {
			Uri licenseUri;
			if (Licenses == null) {
				licenseUri = null;
				if (resourceAssembly == null) {
					string licenseFile = AppDomain.CurrentDomain.SetupInformation.LicenseFile;
					System.Security.Permissions.FileIOPermission permission = new System.Security.Permissions.FileIOPermission(System.Security.Permissions.PermissionState.Unrestricted);
					// The asserted file permission lets ApplicationBase be read even when callers
					// up the stack lack file IO rights. The finally reverts it so the assertion
					// does not outlive this read.
					permission.Assert();
					string applicationBase;
					try {
						applicationBase = AppDomain.CurrentDomain.SetupInformation.ApplicationBase;
					} finally {
						CodeAccessPermission.RevertAssert();
					}
					// Both values must exist; the license file name is then resolved relative to
					// the application base.
					if (licenseFile != null && applicationBase != null) {
						licenseUri = new Uri(new Uri(applicationBase), licenseFile);
					}
				}
				// Runs only when no license file URI was formed and no assembly was passed in. It
				// uses the entry assembly, or scans all loaded assemblies when there is none.
				if ((licenseUri == (Uri)null) && (resourceAssembly == null)) {
					resourceAssembly = System.Reflection.Assembly.GetEntryAssembly();
					if (resourceAssembly == null) {
						System.Reflection.Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
						for (int i = 0; i < assemblies.Length; i++) {
							System.Reflection.Assembly assembly = assemblies[i];
							// Dynamic in-memory assemblies are skipped; they have no code base
							// file to name the resource after.
							if (assembly is System.Reflection.Emit.AssemblyBuilder) {
								continue;
							}
							// The resource name is the code base file name plus ".licenses", e.g.
							// "App.exe" gives "App.exe.licenses". An exact lookup is tried before
							// the case-insensitive one.
							string assemblyName = new Uri(assembly.EscapedCodeBase, true).LocalPath;
							assemblyName = new System.IO.FileInfo(assemblyName).Name;
							System.IO.Stream stream = assembly.GetManifestResourceStream(assemblyName + ".licenses");
							if (stream == null) {
								stream = GetResourceStreamIgnoreCase(assembly, assemblyName + ".licenses");
							}
							if (stream != null) {
								// The upper-cased file name is the key the stream's first element
								// must match. The loop stops at the first assembly whose resource
								// is found, even if that key does not match.
								LoadLicenses(stream, assemblyName.ToUpper(System.Globalization.CultureInfo.InvariantCulture), this);
								break;
							}
						}
					} else {
						string assemblyName = new Uri(resourceAssembly.EscapedCodeBase, true).LocalPath;
						assemblyName = new System.IO.FileInfo(assemblyName).Name;
						string resourceName = assemblyName + ".licenses";
						System.IO.Stream stream = resourceAssembly.GetManifestResourceStream(resourceName);
						if (stream == null) {
							string matchedName = null;
							System.Globalization.CompareInfo compare = System.Globalization.CultureInfo.InvariantCulture.CompareInfo;
							string[] resources = resourceAssembly.GetManifestResourceNames();
							for (int i = 0; i < resources.Length; i++) {
								string name = resources[i];
								if (compare.Compare(name, resourceName, System.Globalization.CompareOptions.IgnoreCase) == 0) {
									matchedName = name;
									break;
								}
							}
							if (matchedName != null) {
								stream = resourceAssembly.GetManifestResourceStream(matchedName);
							}
						}
						if (stream != null) {
							LoadLicenses(stream, assemblyName.ToUpper(System.Globalization.CultureInfo.InvariantCulture), this);
						}
					}
				}
				// The license file is read only when no resource produced a table. Its key is the
				// last URI segment without its final extension, e.g. "app.exe.licenses" becomes
				// "APP.EXE".
				if (licenseUri != (Uri)null && Licenses == null) {
					System.IO.Stream stream = OpenLicenseStream(licenseUri);
					if (stream != null) {
						string[] segments = licenseUri.Segments;
						string lastSegment = segments[segments.Length - 1];
						string baseName = lastSegment.Substring(0, lastSegment.LastIndexOf("."));
						LoadLicenses(stream, baseName.ToUpper(System.Globalization.CultureInfo.InvariantCulture), this);
					}
				}
				if (Licenses == null) {
					// The empty table is cached so later lookups return null without retrying the
					// load.
					Licenses = new Hashtable();
				}
			}
			// A type with no entry yields null, because the Hashtable indexer returns null for
			// missing keys.
			string value = (string)Licenses[type.AssemblyQualifiedName];
			return value;
		}
		/// <summary>
		/// Picks the first resource name equal to the given one ignoring case under the invariant
		/// culture. If none matches, the original name is requested unchanged.
		/// </summary>
		private System.IO.Stream GetResourceStreamIgnoreCase(System.Reflection.Assembly assembly, string resourceName) {
			System.Globalization.CompareInfo compare = System.Globalization.CultureInfo.InvariantCulture.CompareInfo;
			string[] resources = assembly.GetManifestResourceNames();
			for (int i = 0; i < resources.Length; i++) {
				string name = resources[i];
				if (compare.Compare(name, resourceName, System.Globalization.CompareOptions.IgnoreCase) == 0) {
					resourceName = name;
					break;
				}
			}
			System.IO.Stream stream = assembly.GetManifestResourceStream(resourceName);
			return stream;
		}
		/// <summary>
		/// The payload must be an object array whose first element is a string equal to cryptoKey
		/// and whose second is the Hashtable. Any other shape leaves context.Licenses untouched,
		/// and the table goes to the context passed in.
		/// </summary>
		internal void LoadLicenses(System.IO.Stream stream, string cryptoKey, ResourceLicenseContext context) {
			System.Runtime.Serialization.IFormatter formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
			// PermitOnly narrows the permissions in effect to serialization formatting, and the
			// Assert grants that one permission for Deserialize. Both are reverted in the finally,
			// whether or not deserialization throws.
			new System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityPermissionFlag.SerializationFormatter).PermitOnly();
			object deserialized;
			try {
				new System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityPermissionFlag.SerializationFormatter).Assert();
				deserialized = formatter.Deserialize(stream);
			} finally {
				CodeAccessPermission.RevertAssert();
				CodeAccessPermission.RevertPermitOnly();
			}
			if (deserialized is object[]) {
				object[] fields = (object[])deserialized;
				if (fields[0] is string && ((string)fields[0]) == cryptoKey) {
					context.Licenses = (Hashtable)fields[1];
				}
			}
		}
		/// <summary>
		/// Opens the URI through WebClient under an asserted unrestricted permission set. Any
		/// exception is swallowed and yields null, which the caller treats as no license file.
		/// </summary>
		private static System.IO.Stream OpenLicenseStream(Uri licenseUri) {
			System.IO.Stream result = null;
			System.Security.PermissionSet permissions = new System.Security.PermissionSet(System.Security.Permissions.PermissionState.Unrestricted);
			permissions.Assert();
			try {
				System.Net.WebClient client = new System.Net.WebClient();
				result = client.OpenRead(licenseUri.ToString());
			} catch (Exception) {
			} finally {
				CodeAccessPermission.RevertAssert();
			}
			System.IO.Stream stream = result;
			return stream;
		}
	}
}
