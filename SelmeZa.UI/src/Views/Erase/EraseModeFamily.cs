/*
 * Groups erase modes into four families: overwrite, sanitize, secure erase and FormatNvm.
 */
namespace SelmeZa.UI.Views.Erase;
 
 public enum EraseModeFamily
 {
     Overwrite,
     Sanitize,
     SecureErase,
     FormatNvm
 }
