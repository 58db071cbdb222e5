/*
 * Holds fixed product identity strings and feature switches as static read-only properties. Each
 * getter returns the same constant on every call, so callers need no setup, no call order, and
 * share no changing state.
 */
namespace MiraTia
{
  public static class GarriFenFR
  {
    /// <summary>V2 - hard coded project info of courier add-in</summary>
    public static string GetProductName
    {
      get { return "WZEC"; }
    }
    /// <summary>
    /// This returns a different string from GetProductName, so code that needs the sign-up product
    /// name must read this property rather than reuse the product name.
    /// </summary>
    public static string GetSignUpProdName
    {
      get { return "COURIER"; }
    }

    /// <summary>V2 - hard coded project info of courier add-in</summary>
    public static string GetFriendlyName
    {
      get { return "QuavoTor Courier"; }
    }

    public static string GetVendorID
    {
      get { return "wzeca"; }
    }

    public static bool SupportAttachFile
    {
      get { return true; }
    }

    public static bool SupportAutoZip
    {
      get { return true; }
    }

    public static bool SupportEncryption
    {
      get { return true; }
    }

    public static bool SupportObvoriading
    {
      get { return true; }
    }

    public static bool SupportCertified
    {
      get { return true; }
    }

    public static bool SupportAttachLargeFile
    {
      get { return true; }
    }

    public static bool SupportCompression
    {
      get { return true; }
    }

    public static bool SupportCourierStyleInterface
    {
      get { return true; }
    }

    /// <summary>
    /// This is the only feature switch in this class that returns false, while
    /// SupportCourierStyleInterface returns true.
    /// </summary>
    public static bool SupportExpressStyleInterface
    {
      get { return false; }
    }

    public static bool SupportUpdates
    {
      get { return true; }
    }
    public static bool SupportBuy
    {
      get { return true; }
    }

    /// <summary>
    /// Both this and SupportBuy return true, so evaluation and purchase are reported as available
    /// together.
    /// </summary>
    public static bool SupportEvaluationVersion
    {
      get { return true; }
    }
  }
}
