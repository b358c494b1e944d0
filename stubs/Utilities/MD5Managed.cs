// Stand-in for MD5Managed (a managed MD5 HashAlgorithm of public code): hands on to
// System.Security.Cryptography.MD5.
using System;
using System.Security.Cryptography;

public class MD5Managed : HashAlgorithm
{
  readonly MD5 mMd5 = MD5.Create();

  public MD5Managed()
  {
    HashSizeValue = 128;
  }

  public override void Initialize()
  {
    mMd5.Initialize();
  }

  protected override void HashCore(byte[] array, int ibStart, int cbSize)
  {
    mMd5.TransformBlock(array, ibStart, cbSize, null, 0);
  }

  protected override byte[] HashFinal()
  {
    mMd5.TransformFinalBlock(Array.Empty<byte>(), 0, 0);
    return mMd5.Hash;
  }

  protected override void Dispose(bool disposing)
  {
    if (disposing) mMd5.Dispose();
    base.Dispose(disposing);
  }
}
