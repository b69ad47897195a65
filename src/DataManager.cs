/*
 * Saves GameData as XML under Application.persistentDataPath and loads it back, returning null
 * when the file is missing or cannot be parsed. Encrypt and Decrypt use TripleDES in ECB mode with
 * PKCS7 padding and Base64 text. Decrypt needs the same key and useHashing value that Encrypt
 * used.
 */
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

public class DataManager
{
    public static void SaveData(GameData data, string fileName)
    {
        XmlSerializer serializer = new XmlSerializer(typeof(GameData));
        // File.Create replaces any existing file.
        FileStream stream = File.Create(Application.persistentDataPath + "/" + fileName);

        serializer.Serialize(stream, data);

        stream.Close();
    }

    public static GameData LoadData(string fileName)
    {
        if (File.Exists(Application.persistentDataPath + "/" + fileName))
        {
            XmlSerializer serializer = new XmlSerializer(typeof(GameData));
            // DTDs are rejected and no resolver is set, so the reader fetches no external
            // entities.
            XmlReaderSettings settings = new XmlReaderSettings
            {
                DtdProcessing = DtdProcessing.Prohibit,
                XmlResolver = null
            };
            FileStream stream = File.Open(Application.persistentDataPath + "/" + fileName, FileMode.Open);
            GameData data;

            try
            {
                using (XmlReader reader = XmlReader.Create(stream, settings))
                {
                    data = (GameData)serializer.Deserialize(reader);
                }
            }
            catch (InvalidOperationException)
            {
                data = null;
            }
            catch (XmlException)
            {
                data = null;
            }
            finally
            {
                stream.Close();
            }

            return data;
        }
        else
            return null;
    }

    public static string Encrypt(string toEncrypt, string key, bool useHashing)
    {
        byte[] keyArray;
        byte[] toEncryptArray = Encoding.UTF8.GetBytes(toEncrypt);

        if (useHashing)
        {
            var hashmd5 = new MD5CryptoServiceProvider();

            // MD5 gives 16 bytes, which is a valid TripleDES key length.
            keyArray = hashmd5.ComputeHash(Encoding.UTF8.GetBytes(key));
            hashmd5.Clear();
        }
        else
            keyArray = Encoding.UTF8.GetBytes(key);

        var tdes = new TripleDESCryptoServiceProvider();

        tdes.Key = keyArray;
        // ECB uses no IV, so the same text and key always give the same Base64.
        tdes.Mode = CipherMode.ECB;
        tdes.Padding = PaddingMode.PKCS7;

        ICryptoTransform cTransform = tdes.CreateEncryptor();
        byte[] resultArray = cTransform.TransformFinalBlock(toEncryptArray, 0, toEncryptArray.Length);

        tdes.Clear();

        return Convert.ToBase64String(resultArray, 0, resultArray.Length);
    }

    public static string Decrypt(string cipherString, string key, bool useHashing)
    {
        byte[] keyArray;
        // Text that isn't valid Base64 throws FormatException here.
        byte[] toDecryptArray = Convert.FromBase64String(cipherString);

        if (useHashing)
        {
            var hashmd5 = new MD5CryptoServiceProvider();

            keyArray = hashmd5.ComputeHash(Encoding.UTF8.GetBytes(key));
            hashmd5.Clear();
        }
        else
            keyArray = Encoding.UTF8.GetBytes(key);

        var tdes = new TripleDESCryptoServiceProvider();

        tdes.Key = keyArray;
        tdes.Mode = CipherMode.ECB;
        tdes.Padding = PaddingMode.PKCS7;

        ICryptoTransform cTransform = tdes.CreateDecryptor();
        // A wrong key or damaged input can throw CryptographicException when the padding is
        // checked.
        byte[] resultArray = cTransform.TransformFinalBlock(toDecryptArray, 0, toDecryptArray.Length);

        tdes.Clear();

        return Encoding.UTF8.GetString(resultArray);
    }
}
