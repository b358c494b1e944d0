/*
 * Holds one save payload as raw bytes, as a Base64 string, or as both, and makes the missing form
 * only when it is first read, keeping it in the struct's fields. Compare decides equality by bytes
 * when both saves hold bytes, otherwise by Base64 text, and treats two empty saves as equal.
 */
using System;

using UnityEngine;

public struct CloudSave {

    private string mDataBase64;
    private byte[] mData;

    public CloudSave(string dataBase64) {
        mDataBase64 = dataBase64;
        mData = null;
    }

    public CloudSave(byte[] data) {
        mDataBase64 = null;
        mData = data;
    }

    public byte[] data {
        get {
            if (mData != null)
                return mData;

            // A malformed Base64 string is logged and leaves mData null, so data returns null
            // instead of throwing, and the next read tries decoding again.
            try {
                if (mDataBase64 != null)
                    mData = Convert.FromBase64String(mDataBase64);
            } catch (Exception err) {
                Debug.LogException(err);
            }

            return mData;
        }
    }

    public string dataBase64 {
        get {
            if (mDataBase64 != null)
                return mDataBase64;

            if (mData != null)
                mDataBase64 = Convert.ToBase64String(mData);

            return mDataBase64;
        }
    }

    /// <summary>
    /// Empty means neither form is set; a save built from an empty array or an empty string is not
    /// empty.
    /// </summary>
    public bool isEmpty {
        get { return mData == null && mDataBase64 == null; }
    }

    public void SetData(byte[] data) {
        mDataBase64 = null;
        mData = data;
    }

    /// <summary>
    /// Stores both forms as given without checking that the string encodes the bytes; each getter
    /// then returns the form it is asked for unchanged.
    /// </summary>
    public void SetData(byte[] data, string base64) {
        mData = data;
        mDataBase64 = base64;
    }

    public static bool Compare(CloudSave s1, CloudSave s2) {
        if (s1.mData != null && s2.mData != null) {
            if (ReferenceEquals(s1.mData, s2.mData))
                return true;

            var b1 = s1.mData;
            var b2 = s2.mData;
            var len1 = b1.Length;
            var len2 = b2.Length;

            if (len1 != len2)
                return false;

            for (int i = 0; i < len1; i++) {
                if (b1[i] != b2[i])
                    return false;
            }

            return true;
        } else if (s1.dataBase64 != null && s2.dataBase64 != null) {
            if (ReferenceEquals(s1.dataBase64, s2.dataBase64))
                return true;

            var b1 = s1.dataBase64;
            var b2 = s2.dataBase64;
            var len1 = b1.Length;
            var len2 = b2.Length;

            if (len1 != len2)
                return false;

            for (int i = 0; i < len1; i++) {
                if (b1[i] != b2[i])
                    return false;
            }

            return true;
        } else if (s1.mData == null && s2.mData == null && s1.mDataBase64 == null && s2.mDataBase64 == null) {
            return true; // both are empty
        }


        return false;
    }
}
