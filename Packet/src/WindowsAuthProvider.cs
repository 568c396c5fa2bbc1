/*
 * Implements the login provider with fixed, built-in data: a hardcoded local user, a hardcoded
 * list of raw contacts, and push, notice and friend calls that do little or nothing. Initialize
 * starts the SDK singleton and switches on test mode unless the session's zone is "real".
 * PrepareLogin then starts two coroutines on PhoneInterface.instance: one watches status and asks
 * the UI to show a login button once the provider is logged off, and the other turns the raw
 * contacts into Contact objects, an account-id lookup and a checksum. Login moves status to ready,
 * and Logout moves it to none, after a server logout packet when a session is open. The contact
 * list, the lookup and tempUrlIdx are shared state written by the contact builder.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class WindowsAuthProvider : AuthProvider
{

	/// <summary>
	/// Plain input record for NewContact; each entry becomes one Contact unless its phoneNumber is
	/// null or empty.
	/// </summary>
	private class RawContact
	{
		public string name;
		public string phoneNumber;
		public bool supportedDevice;
		/// <summary>
		/// Left false unless an initializer sets it; in GetRawContacts only the test2222 entry sets
		/// it to true.
		/// </summary>
		public bool messageBlocked;
	}

	/// <summary>
	/// Thumbnail URL for the local user only; contacts take theirs from tempUrls instead.
	/// </summary>
	private const string tempUrl = "http://profile.example/thumb/local_user.jpg";
	
	
	/// <summary>
	/// Backing field for localUser, filled on the first read and reused after that.
	/// </summary>
	private Contact _localUser;

	public override Status status { get; protected set; }

	public override Contact localUser
	{
		get
		{
			// The local user is built lazily, so the first read of localUser creates it and every
			// later read returns the same object.
			if(_localUser == null)
			{
				string phoneNumber = GetLocalPhoneNumber();
				string name = "unknown";
				// The phone number from GetLocalPhoneNumber becomes the id, and the display name
				// is always "unknown".
				_localUser = new Contact(AuthType.tel, phoneNumber, name, tempUrl, "test", false, true);
			}
			return _localUser;
		}
		// The setter discards its value, so the cached user can't be replaced from outside the
		// getter.
		protected set {}
	}

	public override int timestamp
	{
		// Always reports 0, and the setter below discards any value written.
		get{ return 0; }
		protected set{}
	}

	public override string authToken {
		get {
			// No token is kept, so callers always get an empty string.
			return string.Empty;
		}
		protected set {
		}
	}


	public override List<Contact> unplayedContacts
	{
		// Returns the same list object as contacts, so changes to one show up in the other; both
		// stay null until _BuildContacts has run.
		get{return contacts;}
		protected set{}
	}

	/// <summary>
	/// Assigned a new list on each _BuildContacts run, so a reference taken before a rebuild keeps
	/// pointing at the old list.
	/// </summary>
	public override List<Contact> contacts { get; protected set; }
	/// <summary>
	/// Set from CalcContactsCRC only after every contact has been added, so it matches the finished
	/// list.
	/// </summary>
	public override int contactsCRC { get; protected set; }
	/// <summary>
	/// Maps GetAccountId() of each built contact to that contact; a repeated id keeps the contact
	/// added last.
	/// </summary>
	override protected Dictionary<string,Contact> accountIdToContacts { get; set; }


	/// <summary>
	/// Stored by PrepareLogin and invoked by _PrepareLogin; it has to be non-null by the time the
	/// logged-off branch runs.
	/// </summary>
	private Action showLoginButtonCallback;
	/// <summary>
	/// When true, the logged-off branch calls Login at once instead of showing the login button;
	/// nothing in this class sets it to true.
	/// </summary>
	private bool simulatePersistedLogin = false;



	/// <summary>
	/// Thumbnail URLs handed out in turn by NewContact. With 357 entries, the index runs from 0 to
	/// 356 and then wraps back to 0.
	/// </summary>
	private List<string> tempUrls = new List<string> {
		"http://profile.example/thumb/001_110x110_c.jpg",
"http://profile.example/thumb/002_110x110_c.jpg",
"http://profile.example/thumb/003_110x110_c.jpg",
"http://profile.example/thumb/004_110x110_c.jpg",
"http://profile.example/thumb/005_110x110_c.jpg",
"http://profile.example/thumb/006_110x110_c.jpg",
"http://profile.example/thumb/007_110x110_c.jpg",
"http://profile.example/thumb/008_110x110_c.jpg",
"http://profile.example/thumb/009_110x110_c.jpg",
"http://profile.example/thumb/010_110x110_c.jpg",
"http://profile.example/thumb/011_110x110_c.jpg",
"http://profile.example/thumb/012_110x110_c.jpg",
"http://profile.example/thumb/013_110x110_c.jpg",
"http://profile.example/thumb/014_110x110_c.jpg",
"http://profile.example/thumb/015_110x110_c.jpg",
"http://profile.example/thumb/016_110x110_c.jpg",
"http://profile.example/thumb/017_110x110_c.jpg",
"http://profile.example/thumb/018_110x110_c.jpg",
"http://profile.example/thumb/019_110x110_c.jpg",
"http://profile.example/thumb/020_110x110_c.jpg",
"http://profile.example/thumb/021_110x110_c.jpg",
"http://profile.example/thumb/022_110x110_c.jpg",
"http://profile.example/thumb/023_110x110_c.jpg",
"http://profile.example/thumb/024_110x110_c.jpg",
"http://profile.example/thumb/025_110x110_c.jpg",
"http://profile.example/thumb/026_110x110_c.jpg",
"http://profile.example/thumb/027_110x110_c.jpg",
"http://profile.example/thumb/028_110x110_c.jpg",
"http://profile.example/thumb/029_110x110_c.jpg",
"http://profile.example/thumb/030_110x110_c.jpg",
"http://profile.example/thumb/031_110x110_c.jpg",
"http://profile.example/thumb/032_110x110_c.jpg",
"http://profile.example/thumb/033_110x110_c.jpg",
"http://profile.example/thumb/034_110x110_c.jpg",
"http://profile.example/thumb/035_110x110_c.jpg",
"http://profile.example/thumb/036_110x110_c.jpg",
"http://profile.example/thumb/037_110x110_c.jpg",
"http://profile.example/thumb/038_110x110_c.jpg",
"http://profile.example/thumb/039_110x110_c.jpg",
"http://profile.example/thumb/040_110x110_c.jpg",
"http://profile.example/thumb/041_110x110_c.jpg",
"http://profile.example/thumb/042_110x110_c.jpg",
"http://profile.example/thumb/043_110x110_c.jpg",
"http://profile.example/thumb/044_110x110_c.jpg",
"http://profile.example/thumb/045_110x110_c.jpg",
"http://profile.example/thumb/046_110x110_c.jpg",
"http://profile.example/thumb/047_110x110_c.jpg",
"http://profile.example/thumb/048_110x110_c.jpg",
"http://profile.example/thumb/049_110x110_c.jpg",
"http://profile.example/thumb/050_110x110_c.jpg",
"http://profile.example/thumb/051_110x110_c.jpg",
"http://profile.example/thumb/052_110x110_c.jpg",
"http://profile.example/thumb/053_110x110_c.jpg",
"http://profile.example/thumb/054_110x110_c.jpg",
"http://profile.example/thumb/055_110x110_c.jpg",
"http://profile.example/thumb/056_110x110_c.jpg",
"http://profile.example/thumb/057_110x110_c.jpg",
"http://profile.example/thumb/058_110x110_c.jpg",
"http://profile.example/thumb/059_110x110_c.jpg",
"http://profile.example/thumb/060_110x110_c.jpg",
"http://profile.example/thumb/061_110x110_c.jpg",
"http://profile.example/thumb/062_110x110_c.jpg",
"http://profile.example/thumb/063_110x110_c.jpg",
"http://profile.example/thumb/064_110x110_c.jpg",
"http://profile.example/thumb/065_110x110_c.jpg",
"http://profile.example/thumb/066_110x110_c.jpg",
"http://profile.example/thumb/067_110x110_c.jpg",
"http://profile.example/thumb/068_110x110_c.jpg",
"http://profile.example/thumb/069_110x110_c.jpg",
"http://profile.example/thumb/070_110x110_c.jpg",
"http://profile.example/thumb/071_110x110_c.jpg",
"http://profile.example/thumb/072_110x110_c.jpg",
"http://profile.example/thumb/073_110x110_c.jpg",
"http://profile.example/thumb/074_110x110_c.jpg",
"http://profile.example/thumb/075_110x110_c.jpg",
"http://profile.example/thumb/076_110x110_c.jpg",
"http://profile.example/thumb/077_110x110_c.jpg",
"http://profile.example/thumb/078_110x110_c.jpg",
"http://profile.example/thumb/079_110x110_c.jpg",
"http://profile.example/thumb/080_110x110_c.jpg",
"http://profile.example/thumb/081_110x110_c.jpg",
"http://profile.example/thumb/082_110x110_c.jpg",
"http://profile.example/thumb/083_110x110_c.jpg",
"http://profile.example/thumb/084_110x110_c.jpg",
"http://profile.example/thumb/085_110x110_c.jpg",
"http://profile.example/thumb/086_110x110_c.jpg",
"http://profile.example/thumb/087_110x110_c.jpg",
"http://profile.example/thumb/088_110x110_c.jpg",
"http://profile.example/thumb/089_110x110_c.jpg",
"http://profile.example/thumb/090_110x110_c.jpg",
"http://profile.example/thumb/091_110x110_c.jpg",
"http://profile.example/thumb/092_110x110_c.jpg",
"http://profile.example/thumb/093_110x110_c.jpg",
"http://profile.example/thumb/094_110x110_c.jpg",
"http://profile.example/thumb/095_110x110_c.jpg",
"http://profile.example/thumb/096_110x110_c.jpg",
"http://profile.example/thumb/097_110x110_c.jpg",
"http://profile.example/thumb/098_110x110_c.jpg",
"http://profile.example/thumb/099_110x110_c.jpg",
"http://profile.example/thumb/100_110x110_c.jpg",
"http://profile.example/thumb/101_110x110_c.jpg",
"http://profile.example/thumb/102_110x110_c.jpg",
"http://profile.example/thumb/103_110x110_c.jpg",
"http://profile.example/thumb/104_110x110_c.jpg",
"http://profile.example/thumb/105_110x110_c.jpg",
"http://profile.example/thumb/106_110x110_c.jpg",
"http://profile.example/thumb/107_110x110_c.jpg",
"http://profile.example/thumb/108_110x110_c.jpg",
"http://profile.example/thumb/109_110x110_c.jpg",
"http://profile.example/thumb/110_110x110_c.jpg",
"http://profile.example/thumb/111_110x110_c.jpg",
"http://profile.example/thumb/112_110x110_c.jpg",
"http://profile.example/thumb/113_110x110_c.jpg",
"http://profile.example/thumb/114_110x110_c.jpg",
"http://profile.example/thumb/115_110x110_c.jpg",
"http://profile.example/thumb/116_110x110_c.jpg",
"http://profile.example/thumb/117_110x110_c.jpg",
"http://profile.example/thumb/118_110x110_c.jpg",
"http://profile.example/thumb/119_110x110_c.jpg",
"http://profile.example/thumb/120_110x110_c.jpg",
"http://profile.example/thumb/121_110x110_c.jpg",
"http://profile.example/thumb/122_110x110_c.jpg",
"http://profile.example/thumb/123_110x110_c.jpg",
"http://profile.example/thumb/124_110x110_c.jpg",
"http://profile.example/thumb/125_110x110_c.jpg",
"http://profile.example/thumb/126_110x110_c.jpg",
"http://profile.example/thumb/127_110x110_c.jpg",
"http://profile.example/thumb/128_110x110_c.jpg",
"http://profile.example/thumb/129_110x110_c.jpg",
"http://profile.example/thumb/130_110x110_c.jpg",
"http://profile.example/thumb/131_110x110_c.jpg",
"http://profile.example/thumb/132_110x110_c.jpg",
"http://profile.example/thumb/133_110x110_c.jpg",
"http://profile.example/thumb/134_110x110_c.jpg",
"http://profile.example/thumb/135_110x110_c.jpg",
"http://profile.example/thumb/136_110x110_c.jpg",
"http://profile.example/thumb/137_110x110_c.jpg",
"http://profile.example/thumb/138_110x110_c.jpg",
"http://profile.example/thumb/139_110x110_c.jpg",
"http://profile.example/thumb/140_110x110_c.jpg",
"http://profile.example/thumb/141_110x110_c.jpg",
"http://profile.example/thumb/142_110x110_c.jpg",
"http://profile.example/thumb/143_110x110_c.jpg",
"http://profile.example/thumb/144_110x110_c.jpg",
"http://profile.example/thumb/145_110x110_c.jpg",
"http://profile.example/thumb/146_110x110_c.jpg",
"http://profile.example/thumb/147_110x110_c.jpg",
"http://profile.example/thumb/148_110x110_c.jpg",
"http://profile.example/thumb/149_110x110_c.jpg",
"http://profile.example/thumb/150_110x110_c.jpg",
"http://profile.example/thumb/151_110x110_c.jpg",
"http://profile.example/thumb/152_110x110_c.jpg",
"http://profile.example/thumb/153_110x110_c.jpg",
"http://profile.example/thumb/154_110x110_c.jpg",
"http://profile.example/thumb/155_110x110_c.jpg",
"http://profile.example/thumb/156_110x110_c.jpg",
"http://profile.example/thumb/157_110x110_c.jpg",
"http://profile.example/thumb/158_110x110_c.jpg",
"http://profile.example/thumb/159_110x110_c.jpg",
"http://profile.example/thumb/160_110x110_c.jpg",
"http://profile.example/thumb/161_110x110_c.jpg",
"http://profile.example/thumb/162_110x110_c.jpg",
"http://profile.example/thumb/163_110x110_c.jpg",
"http://profile.example/thumb/164_110x110_c.jpg",
"http://profile.example/thumb/165_110x110_c.jpg",
"http://profile.example/thumb/166_110x110_c.jpg",
"http://profile.example/thumb/167_110x110_c.jpg",
"http://profile.example/thumb/168_110x110_c.jpg",
"http://profile.example/thumb/169_110x110_c.jpg",
"http://profile.example/thumb/170_110x110_c.jpg",
"http://profile.example/thumb/171_110x110_c.jpg",
"http://profile.example/thumb/172_110x110_c.jpg",
"http://profile.example/thumb/173_110x110_c.jpg",
"http://profile.example/thumb/174_110x110_c.jpg",
"http://profile.example/thumb/175_110x110_c.jpg",
"http://profile.example/thumb/176_110x110_c.jpg",
"http://profile.example/thumb/177_110x110_c.jpg",
"http://profile.example/thumb/178_110x110_c.jpg",
"http://profile.example/thumb/179_110x110_c.jpg",
"http://profile.example/thumb/180_110x110_c.jpg",
"http://profile.example/thumb/181_110x110_c.jpg",
"http://profile.example/thumb/182_110x110_c.jpg",
"http://profile.example/thumb/183_110x110_c.jpg",
"http://profile.example/thumb/184_110x110_c.jpg",
"http://profile.example/thumb/185_110x110_c.jpg",
"http://profile.example/thumb/186_110x110_c.jpg",
"http://profile.example/thumb/187_110x110_c.jpg",
"http://profile.example/thumb/188_110x110_c.jpg",
"http://profile.example/thumb/189_110x110_c.jpg",
"http://profile.example/thumb/190_110x110_c.jpg",
"http://profile.example/thumb/191_110x110_c.jpg",
"http://profile.example/thumb/192_110x110_c.jpg",
"http://profile.example/thumb/193_110x110_c.jpg",
"http://profile.example/thumb/194_110x110_c.jpg",
"http://profile.example/thumb/195_110x110_c.jpg",
"http://profile.example/thumb/196_110x110_c.jpg",
"http://profile.example/thumb/197_110x110_c.jpg",
"http://profile.example/thumb/198_110x110_c.jpg",
"http://profile.example/thumb/199_110x110_c.jpg",
"http://profile.example/thumb/200_110x110_c.jpg",
"http://profile.example/thumb/201_110x110_c.jpg",
"http://profile.example/thumb/202_110x110_c.jpg",
"http://profile.example/thumb/203_110x110_c.jpg",
"http://profile.example/thumb/204_110x110_c.jpg",
"http://profile.example/thumb/205_110x110_c.jpg",
"http://profile.example/thumb/206_110x110_c.jpg",
"http://profile.example/thumb/207_110x110_c.jpg",
"http://profile.example/thumb/208_110x110_c.jpg",
"http://profile.example/thumb/209_110x110_c.jpg",
"http://profile.example/thumb/210_110x110_c.jpg",
"http://profile.example/thumb/211_110x110_c.jpg",
"http://profile.example/thumb/212_110x110_c.jpg",
"http://profile.example/thumb/213_110x110_c.jpg",
"http://profile.example/thumb/214_110x110_c.jpg",
"http://profile.example/thumb/215_110x110_c.jpg",
"http://profile.example/thumb/216_110x110_c.jpg",
"http://profile.example/thumb/217_110x110_c.jpg",
"http://profile.example/thumb/218_110x110_c.jpg",
"http://profile.example/thumb/219_110x110_c.jpg",
"http://profile.example/thumb/220_110x110_c.jpg",
"http://profile.example/thumb/221_110x110_c.jpg",
"http://profile.example/thumb/222_110x110_c.jpg",
"http://profile.example/thumb/223_110x110_c.jpg",
"http://profile.example/thumb/224_110x110_c.jpg",
"http://profile.example/thumb/225_110x110_c.jpg",
"http://profile.example/thumb/226_110x110_c.jpg",
"http://profile.example/thumb/227_110x110_c.jpg",
"http://profile.example/thumb/228_110x110_c.jpg",
"http://profile.example/thumb/229_110x110_c.jpg",
"http://profile.example/thumb/230_110x110_c.jpg",
"http://profile.example/thumb/231_110x110_c.jpg",
"http://profile.example/thumb/232_110x110_c.jpg",
"http://profile.example/thumb/233_110x110_c.jpg",
"http://profile.example/thumb/234_110x110_c.jpg",
"http://profile.example/thumb/235_110x110_c.jpg",
"http://profile.example/thumb/236_110x110_c.jpg",
"http://profile.example/thumb/237_110x110_c.jpg",
"http://profile.example/thumb/238_110x110_c.jpg",
"http://profile.example/thumb/239_110x110_c.jpg",
"http://profile.example/thumb/240_110x110_c.jpg",
"http://profile.example/thumb/241_110x110_c.jpg",
"http://profile.example/thumb/242_110x110_c.jpg",
"http://profile.example/thumb/243_110x110_c.jpg",
"http://profile.example/thumb/244_110x110_c.jpg",
"http://profile.example/thumb/245_110x110_c.jpg",
"http://profile.example/thumb/246_110x110_c.jpg",
"http://profile.example/thumb/247_110x110_c.jpg",
"http://profile.example/thumb/248_110x110_c.jpg",
"http://profile.example/thumb/249_110x110_c.jpg",
"http://profile.example/thumb/250_110x110_c.jpg",
"http://profile.example/thumb/251_110x110_c.jpg",
"http://profile.example/thumb/252_110x110_c.jpg",
"http://profile.example/thumb/253_110x110_c.jpg",
"http://profile.example/thumb/254_110x110_c.jpg",
"http://profile.example/thumb/255_110x110_c.jpg",
"http://profile.example/thumb/256_110x110_c.jpg",
"http://profile.example/thumb/257_110x110_c.jpg",
"http://profile.example/thumb/258_110x110_c.jpg",
"http://profile.example/thumb/259_110x110_c.jpg",
"http://profile.example/thumb/260_110x110_c.jpg",
"http://profile.example/thumb/261_110x110_c.jpg",
"http://profile.example/thumb/262_110x110_c.jpg",
"http://profile.example/thumb/263_110x110_c.jpg",
"http://profile.example/thumb/264_110x110_c.jpg",
"http://profile.example/thumb/265_110x110_c.jpg",
"http://profile.example/thumb/266_110x110_c.jpg",
"http://profile.example/thumb/267_110x110_c.jpg",
"http://profile.example/thumb/268_110x110_c.jpg",
"http://profile.example/thumb/269_110x110_c.jpg",
"http://profile.example/thumb/270_110x110_c.jpg",
"http://profile.example/thumb/271_110x110_c.jpg",
"http://profile.example/thumb/272_110x110_c.jpg",
"http://profile.example/thumb/273_110x110_c.jpg",
"http://profile.example/thumb/274_110x110_c.jpg",
"http://profile.example/thumb/275_110x110_c.jpg",
"http://profile.example/thumb/276_110x110_c.jpg",
"http://profile.example/thumb/277_110x110_c.jpg",
"http://profile.example/thumb/278_110x110_c.jpg",
"http://profile.example/thumb/279_110x110_c.jpg",
"http://profile.example/thumb/280_110x110_c.jpg",
"http://profile.example/thumb/281_110x110_c.jpg",
"http://profile.example/thumb/282_110x110_c.jpg",
"http://profile.example/thumb/283_110x110_c.jpg",
"http://profile.example/thumb/284_110x110_c.jpg",
"http://profile.example/thumb/285_110x110_c.jpg",
"http://profile.example/thumb/286_110x110_c.jpg",
"http://profile.example/thumb/287_110x110_c.jpg",
"http://profile.example/thumb/288_110x110_c.jpg",
"http://profile.example/thumb/289_110x110_c.jpg",
"http://profile.example/thumb/290_110x110_c.jpg",
"http://profile.example/thumb/291_110x110_c.jpg",
"http://profile.example/thumb/292_110x110_c.jpg",
"http://profile.example/thumb/293_110x110_c.jpg",
"http://profile.example/thumb/294_110x110_c.jpg",
"http://profile.example/thumb/295_110x110_c.jpg",
"http://profile.example/thumb/296_110x110_c.jpg",
"http://profile.example/thumb/297_110x110_c.jpg",
"http://profile.example/thumb/298_110x110_c.jpg",
"http://profile.example/thumb/299_110x110_c.jpg",
"http://profile.example/thumb/300_110x110_c.jpg",
"http://profile.example/thumb/301_110x110_c.jpg",
"http://profile.example/thumb/302_110x110_c.jpg",
"http://profile.example/thumb/303_110x110_c.jpg",
"http://profile.example/thumb/304_110x110_c.jpg",
"http://profile.example/thumb/305_110x110_c.jpg",
"http://profile.example/thumb/306_110x110_c.jpg",
"http://profile.example/thumb/307_110x110_c.jpg",
"http://profile.example/thumb/308_110x110_c.jpg",
"http://profile.example/thumb/309_110x110_c.jpg",
"http://profile.example/thumb/310_110x110_c.jpg",
"http://profile.example/thumb/311_110x110_c.jpg",
"http://profile.example/thumb/312_110x110_c.jpg",
"http://profile.example/thumb/313_110x110_c.jpg",
"http://profile.example/thumb/314_110x110_c.jpg",
"http://profile.example/thumb/315_110x110_c.jpg",
"http://profile.example/thumb/316_110x110_c.jpg",
"http://profile.example/thumb/317_110x110_c.jpg",
"http://profile.example/thumb/318_110x110_c.jpg",
"http://profile.example/thumb/319_110x110_c.jpg",
"http://profile.example/thumb/320_110x110_c.jpg",
"http://profile.example/thumb/321_110x110_c.jpg",
"http://profile.example/thumb/322_110x110_c.jpg",
"http://profile.example/thumb/323_110x110_c.jpg",
"http://profile.example/thumb/324_110x110_c.jpg",
"http://profile.example/thumb/325_110x110_c.jpg",
"http://profile.example/thumb/326_110x110_c.jpg",
"http://profile.example/thumb/327_110x110_c.jpg",
"http://profile.example/thumb/328_110x110_c.jpg",
"http://profile.example/thumb/329_110x110_c.jpg",
"http://profile.example/thumb/330_110x110_c.jpg",
"http://profile.example/thumb/331_110x110_c.jpg",
"http://profile.example/thumb/332_110x110_c.jpg",
"http://profile.example/thumb/333_110x110_c.jpg",
"http://profile.example/thumb/334_110x110_c.jpg",
"http://profile.example/thumb/335_110x110_c.jpg",
"http://profile.example/thumb/336_110x110_c.jpg",
"http://profile.example/thumb/337_110x110_c.jpg",
"http://profile.example/thumb/338_110x110_c.jpg",
"http://profile.example/thumb/339_110x110_c.jpg",
"http://profile.example/thumb/340_110x110_c.jpg",
"http://profile.example/thumb/341_110x110_c.jpg",
"http://profile.example/thumb/342_110x110_c.jpg",
"http://profile.example/thumb/343_110x110_c.jpg",
"http://profile.example/thumb/344_110x110_c.jpg",
"http://profile.example/thumb/345_110x110_c.jpg",
"http://profile.example/thumb/346_110x110_c.jpg",
"http://profile.example/thumb/347_110x110_c.jpg",
"http://profile.example/thumb/348_110x110_c.jpg",
"http://profile.example/thumb/349_110x110_c.jpg",
"http://profile.example/thumb/350_110x110_c.jpg",
"http://profile.example/thumb/351_110x110_c.jpg",
"http://profile.example/thumb/352_110x110_c.jpg",
"http://profile.example/thumb/353_110x110_c.jpg",
"http://profile.example/thumb/354_110x110_c.jpg",
"http://profile.example/thumb/355_110x110_c.jpg",
"http://profile.example/thumb/356_110x110_c.jpg",
"http://profile.example/thumb/357_110x110_c.jpg"
	};
	/// <summary>
	/// Next tempUrls position for NewContact. It is kept across calls and is never reset, so a
	/// second contact build goes on from where the first stopped.
	/// </summary>
	private int tempUrlIdx = 0;


	/// <summary>
	/// Cache for GetRawContacts; once built, the same list instance is returned every time.
	/// </summary>
	private List<RawContact> rawContacts;
	private List<RawContact> GetRawContacts()
	{
		// Later calls return the cached list, so the entries below are created once per provider
		// instance.
		if(rawContacts != null)
		{
			return rawContacts;
		}

		rawContacts = new List<RawContact>();
		// A null phone number makes NewContact return null, so this entry never reaches contacts;
		// the 18 entries yield 17 contacts.
		rawContacts.Add(new RawContact(){name = "test0000", phoneNumber = null, supportedDevice = true });
		rawContacts.Add(new RawContact(){name = "test1111", phoneNumber = "01000001111", supportedDevice = false });
		rawContacts.Add(new RawContact(){name = "test2222", phoneNumber = "01000002222", supportedDevice = true, messageBlocked = true });
		rawContacts.Add(new RawContact(){name = "test3333", phoneNumber = "01000003333", supportedDevice = false });
		rawContacts.Add(new RawContact(){name = "test4444", phoneNumber = "01000004444", supportedDevice = false });
		rawContacts.Add(new RawContact(){name = "test5555", phoneNumber = "01000015555", supportedDevice = true });
		rawContacts.Add(new RawContact(){name = "test6666", phoneNumber = "01000006666", supportedDevice = false });
		rawContacts.Add(new RawContact(){name = "test7777", phoneNumber = "01000007777", supportedDevice = true });
		rawContacts.Add(new RawContact(){name = "test8888", phoneNumber = "01000008888", supportedDevice = false });
		rawContacts.Add(new RawContact(){name = "test9999", phoneNumber = "01000009999", supportedDevice = true });
		rawContacts.Add(new RawContact(){name = "test9998", phoneNumber = "01000009998", supportedDevice = true });
		rawContacts.Add(new RawContact(){name = "test9997", phoneNumber = "01000009997", supportedDevice = false });
		rawContacts.Add(new RawContact(){name = "test9996", phoneNumber = "01000009996", supportedDevice = true });
		// This number keeps its hyphen, because NewContact passes phoneNumber through unchanged as
		// the contact id.
		rawContacts.Add(new RawContact(){name = "test9995", phoneNumber = "0100000-9995", supportedDevice = true });
		rawContacts.Add(new RawContact(){name = "test9994", phoneNumber = "01000009994", supportedDevice = true });
		// Same number as GetLocalPhoneNumber, so the local user's number also shows up as an
		// ordinary contact.
		rawContacts.Add(new RawContact(){name = "test9993", phoneNumber = "01000009993", supportedDevice = false });
		rawContacts.Add(new RawContact(){name = "test9992", phoneNumber = "01000009991", supportedDevice = false });
		rawContacts.Add(new RawContact(){name = "test1292", phoneNumber = "01000003577", supportedDevice = false });
		return rawContacts;
	}




	/// <summary>
	/// Fixed number used as the local user's id; it matches the test9993 raw contact.
	/// </summary>
	private string GetLocalPhoneNumber()
	{
		return "01000009993";
	}

	/// <summary>
	/// The zone argument is not read; the test-mode choice comes from the session's service info
	/// instead.
	/// </summary>
	override public void Initialize(string zone)
	{

		// Every other step depends on this result: a false return skips them all and throws below.
		bool isInitialized = Seltaria.SeltariaSDK.Instance.InitSDK ();
		if(isInitialized)
		{
			Seltaria.SeltariaSDK.Instance.Kakao.InitKakao(string.Empty,string.Empty);
			// Any zone other than exactly "real", including a differently cased one, turns on test
			// mode before GameLaunched is reported.
			if(MonoSingleton<Session>.instance.GetServiceInfo().zone != "real")
			{
				Seltaria.SeltariaSDK.Instance.SetTestMode();
			}
			Seltaria.SeltariaSDK.Instance.GameLaunched ();
		}
		else
			throw new System.Exception ("[ERROR] can't init seltaria sdk!!");
	}







	/// <summary>
	/// Only showLoginButtonCallback is used; the reregister and auto-login callbacks are ignored.
	/// Unity runs each started coroutine up to its first yield before StartCoroutine returns, so
	/// the status watcher reaches its first wait and the whole contact build finishes before this
	/// method returns.
	/// </summary>
	override public void PrepareLogin(Action showLoginButtonCallback, Action<int> showReregisterPopupCallback, Action autoLoginSuccessCallback)
	{
		this.showLoginButtonCallback = showLoginButtonCallback;
		PhoneInterface.instance.StartCoroutine(_PrepareLogin());
		PhoneInterface.instance.StartCoroutine(_BuildContacts());
	}



	/// <summary>
	/// Runs until PhoneInterface stops it. It acts only when status differs from the value seen on
	/// the last pass, so each change into a handled state fires its branch once. For example,
	/// logoff fires once, a later Login to ready matches no case, and a later return to logoff
	/// fires again.
	/// </summary>
	private IEnumerator _PrepareLogin()
	{
		// Starts from a value that differs from logoff, so the first pass always sees a change and
		// runs the logoff branch.
		Status lastStatus = Status.uninitialized;
		// Set before the loop, so the provider reports logoff as soon as PrepareLogin runs, even
		// before the 0.5 s wait ends.
		status = Status.logoff;
		
		while(true)
		{
			if(lastStatus != status)
			{
				lastStatus = status;
				
				switch(status)
				{
				case Status.logoff:
				{
					if(simulatePersistedLogin)
					{
						// Login sets status to ready at once; the next pass sees that change but
						// has no case for it.
						Login(LoginType.Debug, null);
					}
					else
					{
						// The callback is invoked after this wait, even if status has changed
						// during it, because the case was already chosen before the yield.
						yield return new WaitForSeconds(0.5f);
						showLoginButtonCallback();
					}
					break;
				}
				}
			}
			
			// Yields one frame per pass, so the status check runs once per frame rather than
			// blocking the main thread.
			yield return null;
		}
	}

	/// <summary>
	/// Rebuilds contacts and the id lookup from scratch on every run, but the photo index carries
	/// on from earlier runs.
	/// </summary>
	private IEnumerator _BuildContacts()
	{
		contacts = new List<Contact>();
		accountIdToContacts = new Dictionary<string, Contact>();

		// The local variable hides the rawContacts field; both refer to the same cached list after
		// GetRawContacts returns.
		List<RawContact> rawContacts = GetRawContacts();
		foreach(RawContact c in rawContacts)
		{
			Contact cont = NewContact(c);
			// Raw entries without a phone number give null and are left out of both the list and
			// the lookup.
			if(cont != null)
			{
				contacts.Add(cont);
				accountIdToContacts[cont.GetAccountId()] = cont;
			}
		}

		// Computed after the loop, so the checksum covers every contact added above.
		contactsCRC = CalcContactsCRC();

		// All work is already done before this yield; it only lets the method run as a coroutine.
		yield return null;
	}



	/// <summary>
	/// Calls the base logout first, then finishes through AfterLogout, either at once when no
	/// session is logged in or from the response callback of the server logout packet.
	/// </summary>
	override public void Logout(Action<bool> LogoutCompleteCallback = null)
	{
		base.Logout();

		if(Session.instance.isLoggedIn == true)
		{
			// AfterLogout runs only from the first callback passed to Send; the second argument is
			// null.
			new Packet.Logout().Send (
				r => { AfterLogout(LogoutCompleteCallback); }, null
			);
		}
		else
		{
			AfterLogout(LogoutCompleteCallback);
		}
	}


	/// <summary>
	/// The completion callback is always passed true, on both logout paths.
	/// </summary>
	private void AfterLogout(Action<bool> LogoutCompleteCallback = null)
	{
		// Status becomes none, which the _PrepareLogin watcher has no case for, so the login
		// button is not shown again from here.
		status = Status.none;
		LogoutCompleteCallback.CallIfNotNull(true);
	}


	/// <summary>
	/// Only shows the message box keyed "NotSupportUnregisterPC"; the completion callback is never
	/// invoked.
	/// </summary>
	override public void CancelUnregister(Action cancelUnregisterCompleteCallback = null)
	{
		UI.ShowMessageBoxST("NotSupportUnregisterPC");
	}




	/// <summary>
	/// The login type is ignored and no credentials are checked; status moves straight to ready
	/// before the callback is invoked.
	/// </summary>
	override public void Login(LoginType loginType, Action callback)
	{
		status = Status.ready;
		callback.CallIfNotNull();
	}



	/// <summary>
	/// Stores no setting; only the completion callback is invoked, whatever the flag.
	/// </summary>
	override public void EnablePushNotification(bool trueOrFalse, Action enablePushNotificationCompleteCallback = null)
	{
		enablePushNotificationCompleteCallback.CallIfNotNull();
	}


	/// <summary>
	/// Same as EnablePushNotification: the flag is ignored and only the completion callback is
	/// invoked.
	/// </summary>
	override public void EnableNightPushNotification(bool trueOrFalse, Action enableNightPushNotificationCompleteCallback = null)
	{
		enableNightPushNotificationCompleteCallback.CallIfNotNull();
	}

	/// <summary>
	/// No message is sent to any target; only the completion callback is invoked.
	/// </summary>
	override public void SendPush(List<string> targets, string message, Action sendPushCompleteCallback = null)
	{
		sendPushCompleteCallback.CallIfNotNull();
	}


	override public void ShowNotice()
	{
		// Asks the SDK singleton to show its notice view for the "onLogin" key, with false as the
		// second argument.
		Seltaria.SeltariaSDK.Instance.ShowNoticeView("onLogin", false);
	}


	/// <summary>
	/// Always false, so no account is treated as an SNS friend by this provider.
	/// </summary>
	override public bool IsSNSFriend(string accountId)
	{
		return false;
	}

	private void EnsureContacts()
	{
		if(contacts != null) 
		{
			return;
		}
	}

	/// <summary>
	/// Maps one raw entry to a Contact whose id is the phone number and whose kakaoId is the raw
	/// name. It takes the next thumbnail in turn, or returns null when there is no number.
	/// </summary>
	private Contact NewContact(RawContact c)
	{
		// An empty string is treated like null here, so "" never becomes a contact id.
		if(string.IsNullOrEmpty(c.phoneNumber) == true)
			return null;

		Contact ret = new Contact(
			authType: AuthType.tel,
			id: c.phoneNumber,
			name: c.name,
			photoURL: tempUrls[tempUrlIdx],
			kakaoId: c.name,
			messageBlocked: c.messageBlocked,
			supportedDevice: c.supportedDevice
			);
		// Advances the photo index only when a contact is actually created. For example, the first
		// build creates 17 contacts from indexes 0 to 16 and leaves the index at 17.
		tempUrlIdx = (tempUrlIdx + 1) % tempUrls.Count;
		return ret; 
	}

}
