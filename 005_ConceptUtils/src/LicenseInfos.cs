namespace Concept.Utils
{
    using System;
    
   /// <summary>
   /// Information about a license
   /// </summary>
   public struct LicenseInfos
      {
      /// <summary>
      /// Name of the product licensed
      /// </summary>
      public string ProductName;
      /// <summary>
      /// Name of the company licensed
      /// </summary>
      public string CompanyName;
      /// <summary>
      /// Release version of the product licensed.
      /// </summary>
      public string ReleaseVersion;
      /// <summary>
      /// Date where the license expire
      /// </summary>
      public DateTime ValidityDate;
      /// <summary>
      /// return true if the license is valid
      /// </summary>
      public bool IsValid;
      }
}
