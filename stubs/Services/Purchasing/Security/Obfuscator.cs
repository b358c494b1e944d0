// Stand-in for Unity IAP's Obfuscator: returns the tangle bytes as given (decodes nothing).
namespace UnityEngine.Purchasing.Security
{
  public static class Obfuscator
  {
    public static byte[] DeObfuscate(byte[] data, int[] order, int key)
    {
      return data;
    }
  }
}
