using UnityEngine;
using System.Collections;
using System;
using System.Security.Cryptography;
using System.Text;
using System.Globalization;

public class GenMiscHelpers {

	/// <summary>
	/// Splits a long into its low and high 32 bits, for example 0x0000000100000002 becomes {2, 1}.
	/// </summary>
	public static int[] LongTo2Ints(long a)
	{
		// Store the original bottom 32 bits in "right"
		// by taking a bitwise AND of "a" and a bitmask.
		// Note; "0xFFFFFFFF" is hexadecimal for 2³² − 1.
		// That is, 32 binary 1s - the maximum value for "uint".
		int right = (int)(a & 0xFFFFFFFF);
		int left = (int)(a >> 32);

		return new int[] {right,left};
	}

	public static long TwoIntsToLong(int a1 , int a2){
		// Convert "left" back to a "long" and shift it 32 bits to the left.
		long left = a2;
		left <<= 32;

		// Use a bitwise OR to set all of the right bits.
		left |= (uint)a1;

		return left;
	}


	/// <summary>
	/// Abbreviates with a suffix only when the value is above pAbbrFrom, for example 1,500,000
	/// becomes "2M"; other values are grouped with commas, for example 1234567 becomes "1,234,567".
	/// </summary>
	public static string FormatMoney( long pMoney , bool pAbbreviate , int pAbbrFrom){
		if (pMoney == 0) {
			return pMoney.ToString ();
		}

		if (pAbbreviate) {
			double dCounter = 1000;
			string strValue = string.Empty;

			if (pMoney > pAbbrFrom) {
				double nValue = pMoney;
				int caracter = 0;
				// Strictly greater than, so exactly 1000 stays as "1,000" followed by a space
				// suffix rather than becoming "1K".
				while (nValue > dCounter) {
					nValue = nValue / dCounter;
					caracter++;
				}

				char[] letter = new char[] { ' ', 'K', 'M', 'B', 'T', 'Q', 'U', 'S' };

				strValue += letter [caracter];

				// The format has no decimals, so the scaled value is rounded, for example 1.5
				// becomes "2".
				return string.Format (new CultureInfo ("en-US"), "{0:##,##}", nValue) + strValue;
			}
		}

		return string.Format (new CultureInfo ("en-US"), "{0:##,#}", pMoney);
	}


	public static void GetHardwareInfo(out string pMachineID , out string pMachineInfo){

		pMachineID = SystemInfo.deviceUniqueIdentifier;
		pMachineInfo = SystemInfo.deviceModel + SystemInfo.graphicsDeviceVendor + SystemInfo.processorType;
	}

    public static string Md5(string originalKey)
    {
        UTF8Encoding ue = new UTF8Encoding();
        byte[] bytes = ue.GetBytes(originalKey);

        MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
        byte[] hashBytes = md5.ComputeHash(bytes);

        string hashString = BitConverter.ToString(hashBytes).Replace("-", string.Empty);

        return hashString;
    }


	public static IEnumerator GetMyIp(){
		
		// A correct website page.
		WWW myWWW = new WWW("http://checkip.dyndns.org");

		// Check if we failed to send
		if (myWWW != null)
		{
			while (!myWWW.isDone) {
				yield return myWWW;
			}

			try{
				string IP = myWWW.text;     
				
				// Strip out unwanted HTML
				if (!string.IsNullOrEmpty(IP)) {
					IP = IP.Substring(IP.IndexOf(':') + 1);
					string MyIP = IP.Substring(0, IP.IndexOf('<'));
				}
			}catch(Exception){
			}
		}
	}


	public static bool ScreenTap(){
		if (Input.GetMouseButtonDown (0)) {
			return true;
		}
		return false;
	}
		
	/// <summary>
	/// Determines whether or not the URI is a standard HTTP
	/// hyperlink or secure HTTPS hyperlink.
	/// </summary>
	public static bool IsHttpURL(string pURI)
	{
		Uri uriResult;
		// Create a URI, then check the scheme type.
		if (Uri.TryCreate(pURI, UriKind.Absolute, out uriResult))
		{
			// Return true if the URI is HTTP or HTTPS
			if (uriResult.Scheme == Uri.UriSchemeHttp ||
				uriResult.Scheme == Uri.UriSchemeHttps)
			{
				return true;
			}
		}

		return false;
	}

	public static long Combinations(int pN, int pP)
	{
		// Calculate the combination C(pN, pP)

		if (pP > pN || pP == 0) return 0;
		// Uses the symmetry C(n,p) = C(n,n-p) to loop fewer times; note that C(n,0) returns 0
		// here.
		if (pN == pP) return 1;
		int a = pN - pP;
		if (a > pP) a = pP;

		long c1 = 1;

		for (int i = 0; i < a; i++)
		{
			// Multiplies and divides at each step so the running value stays an exact
			// intermediate combination, C(n, i+1).
			c1 = c1 * (pN - i) / (i + 1);
		}

		return c1;
	}


    public static Vector2 SwitchToRectTransform(RectTransform pFromRectT, RectTransform pToRectT)
    {
        Vector2 pLocalPoint;
        // Passing a null camera assumes Screen Space Overlay canvases for both rects.
        Vector2 tScreenP = RectTransformUtility.WorldToScreenPoint(null, pFromRectT.position);
        RectTransformUtility.ScreenPointToLocalPointInRectangle(pToRectT, tScreenP, null, out pLocalPoint);
        return pLocalPoint;
    }

    public static void TakeScreenshot(string pFilePrefix)
    {
        // The counter is kept in PlayerPrefs so file numbers keep increasing across sessions, for
        // example prefix_0000.png, then prefix_0001.png.
        int tNum = PlayerPrefs.GetInt("ScreenshotNum",0);
        string tFilePath = string.Format("{0}_{1:0000}.png", pFilePrefix, tNum);
        ScreenCapture.CaptureScreenshot(tFilePath);
        ++tNum;
        PlayerPrefs.SetInt("ScreenshotNum", tNum);
    }
}
