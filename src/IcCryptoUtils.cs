/*
 * Converts between byte arrays and hex strings and produces MD5 digests of UTF-8 text as hex.
 */
using UnityEngine;
using System.Text;
using System.Security.Cryptography;
using System;

using UnityEngine.SceneManagement;


public class IcCryptoUtils : MonoBehaviour {

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}

    static string ByteToHexString(byte[] buff)
    {
        string sbinary = "";

        for (int i = 0; i < buff.Length; i++)
        {
            // "x2" gives two lowercase digits per byte, so {0x0A, 0xFF} becomes "0aff".
            sbinary += buff[i].ToString("x2"); // hex format
        }

        return sbinary;
    }

    public static byte[] HexStringToBytes(string hex)
    {
        // An odd-length string gets a trailing '0', so "abc" becomes "abc0" and yields {0xab,
        // 0xc0}. Non-hex characters make Convert.ToByte throw.
        if(hex.Length % 2 == 1)
        {
            //hex cannot be odd
            hex = hex + '0';
        }
        byte[] data = new byte[hex.Length / 2];
        for (int index = 0; index < hex.Length; index+=2)
        {
            data[index / 2] = Convert.ToByte(hex.Substring(index, 2), 16);
        }
        return data;
    }

    public static string MD5Hash(string pInput)
    {
        UTF8Encoding ue = new UTF8Encoding();
        byte[] bytes = ue.GetBytes(pInput);

        MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
        byte[] hashBytes = md5.ComputeHash(bytes);

        // The 16-byte digest becomes 32 uppercase hex digits with the dashes removed. This is
        // unlike ByteToHexString, which gives lowercase.
        string hashString = BitConverter.ToString(hashBytes).Replace("-", string.Empty);

		return hashString;
    }
}
