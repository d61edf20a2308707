/*
 * Loads, verifies, activates, renews and removes signed XML licenses. Each license is stored as a
 * "License" value under one of two per-user registry keys, and two files on disk serve as a
 * fallback source. LoadLicense reads those values, turns a stored "<error>" payload into a status,
 * and otherwise passes the text to ParseLicense, which checks the product, the XML signature, a
 * recorded deactivation time, the hardware id and the expiration, in that order. Activation, trial
 * start and deactivation call web endpoints through DownloadWithRetry and then write or delete the
 * registry values. CheckLicenseAsync runs LicenseRenewalWorker on its own thread; the worker tries
 * automatic renewal, may show a license dialog, and reports the result through
 * LicenseStatusChanged.
 */
using System;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using JalbeVex.Common;
using JalbeVex.Common.Licensing;
using JalbeVex.Common.Services;
using Microsoft.Win32;
using ns1;
using Native;
using ns16;
using IWin32Window = System.Windows.Forms.IWin32Window;
using Registry = Microsoft.Win32.Registry;

namespace Licensing
{
	internal sealed class LicenseManager
	{
		/// <summary>
		/// The license passed by the worker is never null, and error is whatever exception the
		/// worker caught, or null.
		/// </summary>
		public delegate void LicenseStatusCallback(LicenseResult license, LicenseRenewalOutcome outcome, Exception error);

		/// <summary>
		/// Stays null until Init runs, and each call to Init replaces it. DeleteRegistryLicenses
		/// logs through this instance.
		/// </summary>
		private static LicenseManager instance;

		/// <summary>
		/// The worker invokes this on its own background thread, not on the caller's UI thread, so
		/// handlers must do their own marshalling.
		/// </summary>
		public LicenseManager.LicenseStatusCallback LicenseStatusChanged;

		private ILoggerService logger;

		/// <summary>
		/// ParseLicense compares against this value: an expired non-trial license whose expiration
		/// falls before it is reported as OkButLicenseExpired instead of Expired.
		/// </summary>
		private DateTime legacyLicenseCutoff = new DateTime(2023, 11, 30);

		/// <summary>
		/// Computed once per instance. It goes into the trial and activation URLs and seeds the
		/// GUID that names the deactivation key.
		/// </summary>
		private string machineId = DeviceInfo.smethod_6();

		public static LicenseManager Instance
		{
			get
			{
				return LicenseManager.instance;
			}
		}

		private static void SetInstance(LicenseManager licenseManager)
		{
			LicenseManager.instance = licenseManager;
		}

		public static void Init(ILoggerService logger)
		{
			LicenseManager.SetInstance(new LicenseManager(logger));
		}

		private LicenseManager(ILoggerService logger)
		{
			this.logger = logger;
		}

		/// <summary>
		/// Registry values are removed first, then both files. File errors are swallowed, so a
		/// locked file stays in place without any report.
		/// </summary>
		public void DeleteLicenseFiles()
		{
			LicenseManager.DeleteRegistryLicenses();
			try
			{
				if (File.Exists(Utility.smethod_21()))
				{
					File.Delete(Utility.smethod_21());
				}
				if (File.Exists(Utility.smethod_26()))
				{
					File.Delete(Utility.smethod_26());
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Returns at once. The thread is STA because the worker may show message boxes and a modal
		/// form. FirstRunDate drives the worker's seven-day grace period.
		/// </summary>
		public void CheckLicenseAsync(string publicKeyPrimary, string publicKeySecondary, IntPtr ownerWindowHandle, DateTime firstRunDate)
		{
			LicenseRenewalWorker worker = new LicenseRenewalWorker();
			worker.Owner = this;
			worker.PublicKeyPrimary = publicKeyPrimary;
			worker.PublicKeySecondary = publicKeySecondary;
			worker.OwnerWindowHandle = ownerWindowHandle;
			worker.FirstRunDate = firstRunDate;
			Thread thread = new Thread(new ThreadStart(worker.Run));
			thread.SetApartmentState(ApartmentState.STA);
			thread.Start();
		}

		public LicenseResult LoadLicense(string publicKeyPrimary, string publicKeySecondary)
		{
			string addinLicenseXml = "";
			string studioLicenseXml = "";
			// A null key counts as absent. The file fallback below runs only when both keys are
			// null.
			RegistryKey addinKey = RegistryHelper.smethod_0(Registry.CurrentUser, "Software\\JalbeVex\\" + UpdateHelper.GetRegistryProductName(), RegistryKeyPermissionCheck.ReadSubTree);
			RegistryKey studioKey = RegistryHelper.smethod_0(Registry.CurrentUser, "Software\\JalbeVex\\JalbeVex Studio", RegistryKeyPermissionCheck.ReadSubTree);
			LicenseResult result;
			if (addinKey == null && studioKey == null)
			{
				// Neither key exists and neither file exists, so the result is Missing without
				// reading anything.
				if (!File.Exists(Utility.smethod_21()) && !File.Exists(Utility.smethod_26()))
				{
					LicenseResult missingLicense = new LicenseResult();
					missingLicense.method_28(null);
					missingLicense.method_3(LicenseCheckResults.Missing);
					missingLicense.method_13(DateTime.MinValue);
					missingLicense.method_8(false);
					missingLicense.method_5(false);
					return missingLicense;
				}
				// When the files exist, their trimmed text is copied into the registry, so later
				// calls read it from there instead.
				addinLicenseXml = this.ReadAddinLicenseFile().Trim();
				studioLicenseXml = this.ReadStudioLicenseFile().Trim();
				// Empty file text is not written. If both files are empty, both strings stay empty
				// and the branch below reports Missing.
				if (!string.IsNullOrWhiteSpace(addinLicenseXml))
				{
					addinKey = RegistryHelper.OpenOrCreateSubKey(Registry.CurrentUser, "Software\\JalbeVex\\" + UpdateHelper.GetRegistryProductName(), RegistryKeyPermissionCheck.ReadWriteSubTree);
					addinKey.SetValue("License", addinLicenseXml);
				}
				if (!string.IsNullOrWhiteSpace(studioLicenseXml))
				{
					studioKey = RegistryHelper.OpenOrCreateSubKey(Registry.CurrentUser, "Software\\JalbeVex\\JalbeVex Studio", RegistryKeyPermissionCheck.ReadWriteSubTree);
					studioKey.SetValue("License", studioLicenseXml);
				}
			}
			else
			{
				if (addinKey != null)
				{
					// The "as string" cast turns a value of another registry type into null, which
					// is then treated as absent.
					addinLicenseXml = (addinKey.GetValue("License") as string);
				}
				if (studioKey != null)
				{
					studioLicenseXml = (studioKey.GetValue("License") as string);
				}
			}
			// A value that begins with "<error>" is a stored server error, not a license, so it
			// counts as having no license.
			bool hasAddinLicense = !string.IsNullOrWhiteSpace(addinLicenseXml) && !addinLicenseXml.StartsWith("<error>");
			bool hasStudioLicense = !string.IsNullOrWhiteSpace(studioLicenseXml) && !studioLicenseXml.StartsWith("<error>");
			if (!hasAddinLicense && !hasStudioLicense)
			{
				LicenseCheckResults checkResult = LicenseCheckResults.Error;
				// Only the first value decides the category. For example,
				// "<error>Fail_InvalidSerial</error>" loses both tags and maps to InvalidSerial,
				// while an unknown code stays Error. A studio error paired with an empty first
				// value gives Missing.
				if (string.IsNullOrWhiteSpace(addinLicenseXml))
				{
					checkResult = LicenseCheckResults.Missing;
				}
				else
				{
					string errorCode = addinLicenseXml.Replace("<error>", "").Replace("</error>", "");
					if (errorCode == "Fail_StillDeactivated")
					{
						checkResult = LicenseCheckResults.Deactivated;
					}
					else if (errorCode == "Fail_NotEnoughLicenses")
					{
						checkResult = LicenseCheckResults.NotEnoughLicenses;
					}
					else if (errorCode == "Fail_InvalidSerial")
					{
						checkResult = LicenseCheckResults.InvalidSerial;
					}
				}
				LicenseResult errorLicense = new LicenseResult();
				errorLicense.method_28(null);
				errorLicense.method_3(checkResult);
				errorLicense.method_13(DateTime.MinValue);
				errorLicense.method_8(false);
				errorLicense.method_5(false);
				result = errorLicense;
			}
			else
			{
				if (hasAddinLicense && hasStudioLicense)
				{
					// Each license is verified with its own key: the first with the primary key,
					// the second with the secondary key.
					LicenseResult addinLicense = this.ParseLicense(addinLicenseXml, publicKeyPrimary);
					LicenseResult studioLicense = this.ParseLicense(studioLicenseXml, publicKeySecondary);
					if (addinLicense.method_6() && studioLicense.method_6())
					{
						// The comparison is strict, so when the method_15 values are equal the
						// studio license wins.
						if (addinLicense.method_15() > studioLicense.method_15())
						{
							result = addinLicense;
							return result;
						}
						result = studioLicense;
						return result;
					}
					else
					{
						// If neither license satisfies method_6, the studio result is returned
						// together with whatever status it carries.
						if (addinLicense.method_6())
						{
							result = addinLicense;
							return result;
						}
						result = studioLicense;
						return result;
					}
				}
				else if (hasAddinLicense)
				{
					result = this.ParseLicense(addinLicenseXml, publicKeyPrimary);
				}
				else
				{
					result = this.ParseLicense(studioLicenseXml, publicKeySecondary);
				}
			}
			return result;
		}

		public void StartTrial(string email)
		{
			// The email and the machine id are escaped, but ProductCode is inserted as it is.
			string url = "https://api.jalbevex.example".TrimEnd(new char[]
			{
				'/'
			}) + "/license/trial/" + UpdateHelper.ProductCode + "/" + Uri.EscapeDataString(email) + "/" + Uri.EscapeDataString(this.machineId);
			// The response is stored unchanged, even when it is an "<error>" payload; LoadLicense
			// maps such a payload to a status later. Only the first registry key is written.
			string value = this.DownloadWithRetry(url, 3);
			RegistryHelper.OpenOrCreateSubKey(Registry.CurrentUser, "Software\\JalbeVex\\" + UpdateHelper.GetRegistryProductName(), RegistryKeyPermissionCheck.ReadWriteSubTree).SetValue("License", value);
		}

		private string ReadAddinLicenseFile()
		{
			string result;
			if (File.Exists(Utility.smethod_21()))
			{
				result = File.ReadAllText(Utility.smethod_21());
			}
			else
			{
				result = "";
			}
			return result;
		}

		private string ReadStudioLicenseFile()
		{
			string result;
			if (File.Exists(Utility.smethod_26()))
			{
				result = File.ReadAllText(Utility.smethod_26());
			}
			else
			{
				result = "";
			}
			return result;
		}

		/// <summary>
		/// "Studio" or "FD_STUDIO" matches whatever the current product is. Otherwise the value
		/// must equal ProductCode or its paired legacy name. For example, ProductCode "FD_MATH"
		/// accepts "FormulaMath".
		/// </summary>
		private bool IsMatchingProduct(string product)
		{
			if (product.Equals("Studio", StringComparison.InvariantCultureIgnoreCase) || product.Equals("FD_STUDIO", StringComparison.InvariantCultureIgnoreCase))
			{
				return true;
			}
			if (product == UpdateHelper.ProductCode)
			{
				return true;
			}
			string currentProduct;
			if ((currentProduct = UpdateHelper.ProductCode) != null)
			{
				if (currentProduct == "FD_NAV" && product == "GoToSheet")
				{
					return true;
				}
				if (currentProduct == "FD_FORMULAS" && product == "FormulaSpy")
				{
					return true;
				}
				if (currentProduct == "FD_MATH" && product == "FormulaMath")
				{
					return true;
				}
				if (currentProduct == "FD_STUDIO" && product == "Studio")
				{
					return true;
				}
				if (currentProduct == "FD_VISUAL_FORMULAS" && product == "VisualFormulas")
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Supplies the name shown for IncorrectProduct. Unknown codes come back unchanged, and
		/// null or empty gives "".
		/// </summary>
		private string GetProductDisplayName(string product)
		{
			if (string.IsNullOrEmpty(product))
			{
				return "";
			}
			if (product == "FD_NAV")
			{
				return "JalbeVex Navigator";
			}
			if (product == "FD_FORMULAS")
			{
				return "FormulaSpy";
			}
			if (product == "FD_MATH")
			{
				return "JalbeVex Math";
			}
			if (product == "FD_STUDIO")
			{
				return "JalbeVex Studio";
			}
			if (product == "FD_VISUAL_FORMULAS")
			{
				return "FormulaSpy";
			}
			return product;
		}

		/// <summary>
		/// Any exception becomes an Error status. That includes malformed XML, an unparsable date,
		/// and a missing attribute: the collection indexer returns null, so reading .Value on it
		/// throws.
		/// </summary>
		private LicenseResult ParseLicense(string licenseXml, string publicKey)
		{
			LicenseResult license = new LicenseResult();
			LicenseResult result;
			try
			{
				XmlDocument xmlDocument = new XmlDocument();
				xmlDocument.LoadXml(licenseXml);
				XmlAttributeCollection attributes = (xmlDocument.SelectSingleNode("/license") as XmlElement)?.Attributes;
				// With no /license root element, product is null, which gives IncorrectProduct
				// with an empty display name.
				string product = (attributes == null) ? null : attributes["product"].Value;
				if (product != null && this.IsMatchingProduct(product))
				{
					// The signature is checked only after the product matches. A license for
					// another product is therefore reported as IncorrectProduct whether or not it
					// is signed.
					if (!this.VerifySignature(xmlDocument, publicKey))
					{
						license.method_3(LicenseCheckResults.Invalid_Signature);
						result = license;
					}
					else
					{
						string licenseHardwareId = attributes["hardwareId"].Value;
						string licenseType = attributes["type"].Value;
						bool isSubscription = licenseType == "Subscription";
						DateTime created = this.ParseDate(attributes["created"].Value);
						license.method_30(attributes["id"].Value);
						license.method_13(this.ParseDate(attributes["expiration"].Value));
						license.method_16(created);
						license.method_8(licenseType.Equals("Trial", StringComparison.InvariantCultureIgnoreCase));
						license.method_10(isSubscription);
						if (licenseType != "Trial")
						{
							// A full license must carry a serial and all four customer attributes.
							// If any one is missing, the code throws and the result is Error.
							license.method_28(attributes["serial"].Value);
							license.method_19(attributes["customerCompany"].Value);
							license.method_21(attributes["customerName"].Value);
							license.method_25(attributes["customerEmail"].Value);
							license.method_23(attributes["customerPhone"].Value);
						}
						else
						{
							// The trial email comes from the email attribute if present, else from
							// the text of a "name" child, else it is null.
							XmlAttribute emailAttribute = attributes["email"];
							if (emailAttribute != null)
							{
								license.method_25(emailAttribute.Value);
							}
							else
							{
								license.method_25(((XmlElement)xmlDocument.SelectSingleNode("/license")).SelectSingleNode("name")?.InnerText);
							}
						}
						DateTime? lastDeactivation = this.GetLastDeactivationDate();
						// A license created before the last recorded deactivation is rejected.
						// This check runs before the hardware and expiry checks, so storing an old
						// license again after deactivation does not restore it.
						if (lastDeactivation != null && created < lastDeactivation)
						{
							license.method_3(LicenseCheckResults.Deactivated);
							result = license;
						}
						else
						{
							string currentHardwareId;
							bool hardwareMatches = DeviceInfo.smethod_9(licenseHardwareId, out currentHardwareId);
							if (!hardwareMatches)
							{
								license.method_3(LicenseCheckResults.Invalid_HardwareId);
								// Both ids are kept on a mismatch so that callers can show them.
								license.method_34(currentHardwareId);
								license.method_32(licenseHardwareId);
								result = license;
							}
							else if (DateTime.UtcNow > license.method_12())
							{
								license.method_3(LicenseCheckResults.Expired);
								if (!license.method_7())
								{
									// An expired trial stays Expired. A non-trial license is
									// downgraded to OkButLicenseExpired when
									// UpdateHelper.dateTime_0 is earlier than its expiration, or
									// when it expired before legacyLicenseCutoff.
									if (UpdateHelper.dateTime_0 < license.method_12() || license.method_12() < this.legacyLicenseCutoff)
									{
										license.method_3(LicenseCheckResults.OkButLicenseExpired);
									}
								}
								result = license;
							}
							else
							{
								license.method_3(LicenseCheckResults.Ok);
								result = license;
							}
						}
					}
				}
				else
				{
					license.method_3(LicenseCheckResults.IncorrectProduct);
					license.method_36(this.GetProductDisplayName(product));
					result = license;
				}
			}
			catch
			{
				license.method_3(LicenseCheckResults.Error);
				result = license;
			}
			return result;
		}

		/// <summary>
		/// Any exception, such as a malformed key XML or signature, yields false rather than
		/// propagating.
		/// </summary>
		private bool VerifySignature(XmlDocument xmlDocument, string publicKey)
		{
			bool result;
			try
			{
				XmlNamespaceManager xmlNamespaceManager = new XmlNamespaceManager(xmlDocument.NameTable);
				// The prefix lets the XPath below select the XML-DSig Signature element.
				xmlNamespaceManager.AddNamespace("sig", "http://www.w3.org/2000/09/xmldsig#");
				RSACryptoServiceProvider rsaProvider = new RSACryptoServiceProvider();
				rsaProvider.FromXmlString(publicKey);
				SignedXml signedXml = new SignedXml(xmlDocument);
				// Only a Signature that is a direct child of the root element is considered.
				XmlElement signatureElement = xmlDocument.SelectSingleNode("/*/sig:Signature", xmlNamespaceManager) as XmlElement;
				if (signatureElement == null)
				{
					this.logger?.LogError(new Exception("Could not find the signature node on license."));
					result = false;
				}
				else
				{
					signedXml.LoadXml(signatureElement);
					// CheckSignature only proves that the referenced content is signed.
					// ReferencesCoverDocument runs first and makes sure those references cover the
					// whole license document.
					result = this.ReferencesCoverDocument(signedXml, xmlDocument) && signedXml.CheckSignature(rsaProvider);
				}
			}
			catch (Exception)
			{
				result = false;
			}
			return result;
		}

		/// <summary>
		/// A signature with no references fails. An empty URI, meaning the whole document, passes.
		/// "#id" passes only when the id resolves to the root element, and any other URI fails.
		/// </summary>
		private bool ReferencesCoverDocument(SignedXml signedXml, XmlDocument xmlDocument)
		{
			if (signedXml.SignedInfo.References.Count == 0)
			{
				return false;
			}
			foreach (Reference reference in signedXml.SignedInfo.References)
			{
				string uri = reference.Uri;
				if (string.IsNullOrEmpty(uri))
				{
					continue;
				}
				if (uri.StartsWith("#", StringComparison.Ordinal) && signedXml.GetIdElement(xmlDocument, uri.Substring(1)) == xmlDocument.DocumentElement)
				{
					continue;
				}
				return false;
			}
			return true;
		}

		/// <summary>
		/// The serial, machine id, machine name and user name are escaped. A non-empty
		/// Utility.smethod_36 value is appended as it is, with a trailing slash.
		/// </summary>
		public string BuildFullLicenseUrl(string serial)
		{
			string url = string.Concat(new string[]
			{
				"https://api.jalbevex.example/license/full/",
				Uri.EscapeDataString(serial),
				"/",
				Uri.EscapeDataString(this.machineId),
				"/",
				Uri.EscapeDataString(Environment.MachineName),
				"/",
				Uri.EscapeDataString(Environment.UserName)
			});
			if (!string.IsNullOrWhiteSpace(Utility.smethod_36()))
			{
				url = url + "/" + Utility.smethod_36() + "/";
			}
			return url;
		}

		/// <summary>
		/// Unlike the other segments, product is inserted without escaping.
		/// </summary>
		public string BuildFullLicenseByInstallIdUrl(string installId, string product)
		{
			return string.Concat(new string[]
			{
				"https://api.jalbevex.example/license/full-by-installid-v2/",
				Uri.EscapeDataString(installId),
				"/",
				product,
				"/",
				Uri.EscapeDataString(this.machineId),
				"/",
				Uri.EscapeDataString(Environment.MachineName),
				"/",
				Uri.EscapeDataString(Environment.UserName)
			});
		}

		/// <summary>
		/// A serial selects the serial URL, and otherwise a non-empty Utility.smethod_36 selects
		/// the install-id URL. When existingLicenseFilePath is given, its text is used instead of
		/// downloading, but the serial is still validated.
		/// </summary>
		public void ActivateLicense(string serial, string existingLicenseFilePath = null)
		{
			if (!string.IsNullOrWhiteSpace(existingLicenseFilePath) && !File.Exists(existingLicenseFilePath))
			{
				throw new Exception("Existing License File Path not found: [" + existingLicenseFilePath + "]");
			}
			string requestUriString = "";
			bool isStudio = false;
			bool byInstallId = false;
			if (!string.IsNullOrWhiteSpace(serial))
			{
				requestUriString = this.BuildFullLicenseUrl(serial);
				string[] parts = serial.Split(new char[]
				{
					'-'
				});
				// The serial must contain a '-', and its first part must have at least three
				// characters. For example, "XSA-1234" has 'S' as its second character, so it is
				// stored under the studio key.
				if (parts.Length <= 1)
				{
					throw new Exception("Invalid serial number (no separate parts)");
				}
				if (parts[0].Length < 3)
				{
					throw new Exception("Invalid serial number (first part < 3 characters)");
				}
				isStudio = (parts[0][1].ToString().ToUpperInvariant() == "S");
			}
			else if (!string.IsNullOrWhiteSpace(Utility.smethod_36()))
			{
				byInstallId = true;
				requestUriString = this.BuildFullLicenseByInstallIdUrl(Utility.smethod_36(), UpdateHelper.ProductCode);
			}
			try
			{
				string licenseXml = string.IsNullOrWhiteSpace(existingLicenseFilePath) ? this.DownloadWithRetry(requestUriString, 3) : File.ReadAllText(existingLicenseFilePath);
				// On the install-id path the key is chosen from the downloaded product attribute:
				// "FD_STUDIO" selects studio. A parse failure propagates to the caller.
				if (byInstallId)
				{
					XmlDocument xmlDocument = new XmlDocument();
					xmlDocument.LoadXml(licenseXml);
					isStudio = (xmlDocument.SelectSingleNode("license").Attributes["product"].Value == "FD_STUDIO");
				}
				if (isStudio)
				{
					RegistryHelper.OpenOrCreateSubKey(Registry.CurrentUser, "Software\\JalbeVex\\JalbeVex Studio", RegistryKeyPermissionCheck.ReadWriteSubTree).SetValue("License", licenseXml);
				}
				else
				{
					RegistryHelper.OpenOrCreateSubKey(Registry.CurrentUser, "Software\\JalbeVex\\" + UpdateHelper.GetRegistryProductName(), RegistryKeyPermissionCheck.ReadWriteSubTree).SetValue("License", licenseXml);
				}
			}
			catch
			{
				throw;
			}
		}

		/// <summary>
		/// The server call comes first. If it throws after retries, or at once on a 404, nothing
		/// local changes.
		/// </summary>
		public void DeactivateLicense(string serial)
		{
			string value = DeviceInfo.smethod_6();
			string requestUriString = "https://api.jalbevex.example/license/deactivate/" + Uri.EscapeDataString(serial) + "/" + Uri.EscapeDataString(value);
			this.DownloadWithRetry(requestUriString, 3);
			// The timestamp is written before the values are removed, so any license created
			// earlier fails ParseLicense later.
			this.RecordDeactivation();
			LicenseManager.DeleteRegistryLicenses();
			try
			{
				if (File.Exists(Utility.smethod_21()))
				{
					File.Delete(Utility.smethod_21());
				}
				if (File.Exists(Utility.smethod_26()))
				{
					File.Delete(Utility.smethod_26());
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Each value is deleted inside its own try, so one failure does not stop the others.
		/// DeleteValue with false does not throw when the value is absent.
		/// </summary>
		private static void DeleteRegistryLicenses()
		{
			try
			{
				RegistryKey addinKey = RegistryHelper.smethod_0(Registry.CurrentUser, "Software\\JalbeVex\\" + UpdateHelper.GetRegistryProductName(), RegistryKeyPermissionCheck.ReadWriteSubTree);
				RegistryKey studioKey = RegistryHelper.smethod_0(Registry.CurrentUser, "Software\\JalbeVex\\JalbeVex Studio", RegistryKeyPermissionCheck.ReadWriteSubTree);
				try
				{
					if (addinKey != null && addinKey.GetValue("License") != null)
					{
						addinKey.DeleteValue("License", false);
					}
				}
				catch
				{
				}
				try
				{
					if (studioKey != null && studioKey.GetValue("License") != null)
					{
						studioKey.DeleteValue("License", false);
					}
				}
				catch
				{
				}
				try
				{
					RegistryKey machineKey = RegistryHelper.smethod_0(Registry.LocalMachine, "Software\\JalbeVex", RegistryKeyPermissionCheck.ReadWriteSubTree);
					// In the machine-wide key, the License value is removed only when an InstallId
					// value exists.
					if (machineKey != null && machineKey.GetValue("InstallId") != null)
					{
						machineKey.DeleteValue("License", false);
					}
				}
				catch
				{
				}
			}
			catch (Exception exception)
			{
				LicenseManager.Instance.logger?.LogErrorSilent(exception);
			}
		}

		/// <summary>
		/// A 404 is rethrown at once. Other failures are retried without delay, and the last one is
		/// rethrown. For example, with maxAttempts 3, two timeouts followed by a success return the
		/// text, while three failures throw the third. The result is null only when maxAttempts is
		/// zero or less.
		/// </summary>
		private string DownloadWithRetry(string url, int maxAttempts)
		{
			int attempt = 0;
			while (attempt < maxAttempts)
			{
				attempt++;
				try
				{
					FileDownloader downloader = new FileDownloader();
					string result = downloader.method_0(url);
					return result;
				}
				catch (Exception ex)
				{
					if (ex is WebException)
					{
						HttpWebResponse httpWebResponse = ((WebException)ex).Response as HttpWebResponse;
						if (httpWebResponse != null && httpWebResponse.StatusCode == HttpStatusCode.NotFound)
						{
							throw;
						}
					}
					if (attempt >= maxAttempts)
					{
						throw;
					}
				}
			}
			return null;
		}

		private void RecordDeactivation()
		{
			this.WriteDeactivationTimestamp();
		}

		private void WriteDeactivationTimestamp()
		{
			// The key name is derived from machineId plus "REG", so ReadDeactivationTimestamp can
			// rebuild the same name on any later run.
			Guid guid = GuidGenerator.smethod_0(GuidGenerator.guid_1, this.machineId + "REG");
			string keyName = string.Format("{{{0}}}", guid);
			RegistryKey registryKey = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Default).OpenSubKey("Software\\Classes\\CLSID", RegistryKeyPermissionCheck.ReadWriteSubTree, System.Security.AccessControl.RegistryRights.CreateSubKey).CreateSubKey(keyName, RegistryKeyPermissionCheck.ReadWriteSubTree, RegistryOptions.None);
			// The UTC ticks are stored as eight bytes in BitConverter order, under a value
			// literally named "(Default)" that the reader uses as well. A new deactivation
			// overwrites the previous time.
			byte[] bytes = BitConverter.GetBytes(DateTime.UtcNow.Ticks);
			registryKey.CreateSubKey("InProcServer32", RegistryKeyPermissionCheck.ReadWriteSubTree, RegistryOptions.None).SetValue("(Default)", bytes, RegistryValueKind.Binary);
		}

		/// <summary>
		/// Returns null when no deactivation has been recorded; otherwise returns the stored time.
		/// </summary>
		private DateTime? GetLastDeactivationDate()
		{
			DateTime? dateTime = this.ReadDeactivationTimestamp();
			if (dateTime == null)
			{
				return null;
			}
			long ticks = 0L;
			if (dateTime != null)
			{
				DateTime value = dateTime.Value;
				ticks = Math.Max(ticks, value.Ticks);
			}
			return new DateTime?(new DateTime(ticks));
		}

		/// <summary>
		/// A missing key, an empty value or any registry error gives null, which ParseLicense
		/// treats as no deactivation.
		/// </summary>
		private DateTime? ReadDeactivationTimestamp()
		{
			DateTime? result;
			try
			{
				Guid guid = GuidGenerator.smethod_0(GuidGenerator.guid_1, this.machineId + "REG");
				string keyName = string.Format("{{{0}}}", guid);
				RegistryKey registryKey = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Default).OpenSubKey("Software\\Classes\\CLSID\\" + keyName + "\\InProcServer32", RegistryKeyPermissionCheck.ReadSubTree);
				if (registryKey == null)
				{
					result = default(DateTime?);
				}
				else
				{
					byte[] array = registryKey.GetValue("(Default)") as byte[];
					if (array != null && array.Length != 0)
					{
						// ToInt64 needs eight bytes, so a shorter value throws, and the catch
						// turns that into null.
						result = new DateTime?(new DateTime(BitConverter.ToInt64(array, 0)));
					}
					else
					{
						result = default(DateTime?);
					}
				}
			}
			catch
			{
				result = default(DateTime?);
			}
			return result;
		}

		private DateTime ParseDate(string value)
		{
			DateTime result;
			// Accepts two invariant-culture formats: a round-trip form with seven fractional
			// digits, and a US-style form with AM/PM. Anything else throws, and ParseLicense
			// reports that as Error.
			if (!DateTime.TryParseExact(value, "yyyy-MM-ddTHH:mm:ss.fffffff", CultureInfo.InvariantCulture, DateTimeStyles.None, out result) && !DateTime.TryParseExact(value, "M/d/yyyy h:mm:ss tt", CultureInfo.InvariantCulture, DateTimeStyles.None, out result))
			{
				throw new Exception("Unexpected date format: [" + value + "]");
			}
			return result;
		}

		private sealed class LicenseRenewalWorker
		{
			public LicenseManager Owner;

			public string PublicKeyPrimary;

			public string PublicKeySecondary;

			public IntPtr OwnerWindowHandle;

			public DateTime FirstRunDate;

			internal void Run()
			{
				// The short pause runs before the first load.
				Thread.Sleep(200);
				bool gracePeriodOver = false;
				LicenseResult license = null;
				Exception error = null;
				LicenseRenewalOutcome outcome = LicenseRenewalOutcome.const_0;
				try
				{
					license = this.Owner.LoadLicense(this.PublicKeyPrimary, this.PublicKeySecondary);
					// Returning here still runs the finally block, so LicenseStatusChanged is
					// raised on every path, including these early exits.
					if (license.method_6() && license.method_17() >= 0)
					{
						return;
					}
					if (license.method_2() == LicenseCheckResults.OkButLicenseExpired)
					{
						return;
					}
					// When UpdateHelper.smethod_9 is false, the worker skips every automatic
					// attempt and goes straight to the dialog.
					if (UpdateHelper.smethod_9())
					{
						// These flags come from the first load only. Later reloads do not
						// recompute them, so a renewal that fails still lets the trial and
						// install-id attempts run based on the original state.
						bool renewSubscription = license.method_9() && license.method_17() <= 0;
						bool extendTrial = license.method_7() && license.method_17() <= 0;
						bool activateByInstallId = !license.method_4() && !string.IsNullOrWhiteSpace(Utility.smethod_36());
						if (renewSubscription)
						{
							// Exceptions from the renewal or trial calls are not caught here. They
							// skip the dialog and reach the outer catch, which reports them as the
							// error. Failures of the install-id attempt are swallowed.
							this.Owner.ActivateLicense(license.method_27(), null);
							license = this.Owner.LoadLicense(this.PublicKeyPrimary, this.PublicKeySecondary);
							if (license.method_6() && license.method_17() >= 0)
							{
								outcome = LicenseRenewalOutcome.const_2;
								MessageBox.Show(NativeWindow.FromHandle(this.OwnerWindowHandle), "Your subscription license was successfully renewed until " + license.method_14().ToString("d MMM yyyy"), "Trial extended", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
								return;
							}
						}
						if (extendTrial)
						{
							this.Owner.StartTrial(license.method_24());
							license = this.Owner.LoadLicense(this.PublicKeyPrimary, this.PublicKeySecondary);
							if (license.method_6() && license.method_17() >= 0)
							{
								outcome = LicenseRenewalOutcome.const_1;
								MessageBox.Show(NativeWindow.FromHandle(this.OwnerWindowHandle), "Your trial license was successfully extended until " + license.method_14().ToString("d MMM yyyy"), "Trial extended", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
								return;
							}
						}
						if (activateByInstallId)
						{
							try
							{
								this.Owner.ActivateLicense(null, null);
								license = this.Owner.LoadLicense(this.PublicKeyPrimary, this.PublicKeySecondary);
								if (license.method_6() && license.method_17() >= 0)
								{
									outcome = LicenseRenewalOutcome.const_2;
									MessageBox.Show(NativeWindow.FromHandle(this.OwnerWindowHandle), "Your subscription license was successfully renewed until " + license.method_14().ToString("d MMM yyyy"), "Trial extended", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
									return;
								}
							}
							catch
							{
							}
						}
						// Only the renewal and trial paths get a grace period. For example, 3
						// whole days since FirstRunDate returns with no dialog, while 10 days sets
						// gracePeriodOver and shows it.
						int daysSinceFirstRun = (DateTime.UtcNow - this.FirstRunDate).Days;
						if (renewSubscription || extendTrial)
						{
							if (daysSinceFirstRun < 7)
							{
								return;
							}
							gracePeriodOver = true;
						}
					}
					// The dialog is modal, and the license is reloaded afterwards whatever the
					// user did.
					new FormLicense(this.PublicKeyPrimary, this.PublicKeySecondary, this.Owner, this.OwnerWindowHandle.ToInt32()).ShowDialog();
					license = this.Owner.LoadLicense(this.PublicKeyPrimary, this.PublicKeySecondary);
				}
				catch (Exception ex)
				{
					error = ex;
				}
				finally
				{
					if (this.Owner.LicenseStatusChanged != null)
					{
						// If loading threw before any result was assigned, a Missing placeholder
						// is reported instead of null.
						if (license == null)
						{
							license = new LicenseResult();
							license.method_28(null);
							license.method_3(LicenseCheckResults.Missing);
							license.method_13(DateTime.MinValue);
							license.method_8(false);
							license.method_5(false);
						}
						license.method_1(gracePeriodOver);
						this.Owner.LicenseStatusChanged(license, outcome, error);
					}
				}
			}
		}
	}
}
