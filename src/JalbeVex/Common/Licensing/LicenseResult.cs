/*
 * Defines the licence check status, a renewal outcome and LicenseResult. LicenseResult's private
 * fields are each read and written through a numbered getter and setter pair. IsValid and method_6
 * judge validity from the status alone. The date methods work from the one stored expiration
 * value.
 */
using System;

namespace JalbeVex.Common.Licensing
{
	/// <summary>
	/// The members take implicit values from 0 upward, so inserting or reordering members changes
	/// the numbers of the later ones. IsValid accepts only Ok and OkButLicenseExpired.
	/// </summary>
	public enum LicenseCheckResults
	{
		Missing,
		Error,
		Deactivated,
		NotEnoughLicenses,
		InvalidSerial,
		Invalid_Signature,
		Invalid_HardwareId,
		Expired,
		OkButLicenseExpired,
		Ok,
		IncorrectProduct
	}

	public enum LicenseRenewalOutcome
	{
		/// <summary>Nothing was renewed.</summary>
		const_0,
		/// <summary>The trial was extended.</summary>
		const_1,
		/// <summary>The subscription was renewed.</summary>
		const_2
	}

	/// <summary>
	/// The outcome of loading and verifying a licence. Only LicenseManager fills it in, after the
	/// signature check; a new instance is Missing and not valid.
	/// </summary>
	public sealed class LicenseResult
	{
		private bool gracePeriodOver;
		private LicenseCheckResults status = LicenseCheckResults.Missing;
		private bool activatedByInstallId;
		private bool isTrial;
		private bool isSubscription;
		/// <summary>
		/// Until method_13 runs, expiration stays DateTime.MinValue, so method_17 returns a large
		/// negative day count.
		/// </summary>
		private DateTime expiration = DateTime.MinValue;
		private DateTime created;
		private string customerCompany;
		private string customerName;
		private string customerPhone;
		private string customerEmail;
		private string serial;
		private string id;
		/// <summary>
		/// The class only stores both hardware ids and never compares them. A mismatch shows only
		/// through the status passed to method_3.
		/// </summary>
		private string licenseHardwareId;
		private string currentHardwareId;
		private string productDisplayName;

		/// <summary>Ok, or expired while this build was released before the expiry.</summary>
		public bool IsValid()
		{
			return status == LicenseCheckResults.Ok || status == LicenseCheckResults.OkButLicenseExpired;
		}

		/// <summary>
		/// Gives the same result as IsValid.
		/// </summary>
		public bool method_6() => IsValid();

		public bool method_0() => gracePeriodOver;
		public void method_1(bool value) => gracePeriodOver = value;
		public LicenseCheckResults method_2() => status;
		public void method_3(LicenseCheckResults value) => status = value;
		public bool method_4() => activatedByInstallId;
		public void method_5(bool value) => activatedByInstallId = value;
		public bool method_7() => isTrial;
		public void method_8(bool value) => isTrial = value;
		public bool method_9() => isSubscription;
		public void method_10(bool value) => isSubscription = value;
		/// <summary>Expiration (UTC).</summary>
		public DateTime method_12() => expiration;
		/// <summary>
		/// Store a UTC value here: method_14 relabels the stored value as UTC before converting it,
		/// and method_17 subtracts UtcNow. TimeSpan.Days truncates toward zero, so 10.5 days ahead
		/// gives 10 and 12 hours past expiry gives 0, not -1.
		/// </summary>
		public void method_13(DateTime value) => expiration = value;
		/// <summary>Expiration in local time, for display.</summary>
		public DateTime method_14() => DateTime.SpecifyKind(expiration, DateTimeKind.Utc).ToLocalTime();
		public DateTime method_15() => created;
		public void method_16(DateTime value) => created = value;
		/// <summary>Whole days until the expiration; negative once expired.</summary>
		public int method_17() => (expiration - DateTime.UtcNow).Days;
		public string method_18() => customerCompany;
		public void method_19(string value) => customerCompany = value;
		public string method_20() => customerName;
		public void method_21(string value) => customerName = value;
		public string method_22() => customerPhone;
		public void method_23(string value) => customerPhone = value;
		public string method_24() => customerEmail;
		public void method_25(string value) => customerEmail = value;
		public string method_27() => serial;
		public void method_28(string value) => serial = value;
		public string method_29() => id;
		public void method_30(string value) => id = value;
		public string method_31() => licenseHardwareId;
		public void method_32(string value) => licenseHardwareId = value;
		public string method_33() => currentHardwareId;
		public void method_34(string value) => currentHardwareId = value;
		public string method_35() => productDisplayName;
		public void method_36(string value) => productDisplayName = value;
	}
}
