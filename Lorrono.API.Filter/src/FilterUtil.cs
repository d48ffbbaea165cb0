/*
 * Translates between integer codes and member names of the FilterConstant charset, document
 * format, document class and metadata type enums. Each int overload returns Enum.GetName, which is
 * null for a value with no member. Each string overload upper-cases the input, scans the member
 * names for an exact match and returns 0 when none is found.
 */
using System;

namespace Lorrono.API.Filter
{
  internal class FilterUtil
  {
    internal static string GetCharset(int nCharset)
    {
      return Enum.GetName(typeof (FilterConstant.CharSetConstant), nCharset);
    }

    internal static int GetCharset(string s)
    {
      bool found = false;
      // A null s throws here from ToUpper, and only member names written fully in upper case can
      // ever match.
      foreach (string name in Enum.GetNames(typeof (FilterConstant.CharSetConstant)))
      {
        if (s.ToUpper() == name)
        {
          found = true;
          break;
        }
      }
      // Parse runs only after a match, so unmatched text yields 0 instead of an exception.
      return !found ? 0 : (int) Enum.Parse(typeof (FilterConstant.CharSetConstant), s.ToUpper());
    }

    internal static string GetDocFormat(int nDocFormat)
    {
      return Enum.GetName(typeof (FilterConstant.DocFormat), nDocFormat);
    }

    internal static int GetDocFormat(string s)
    {
      bool found = false;
      foreach (string name in Enum.GetNames(typeof (FilterConstant.DocFormat)))
      {
        if (s.ToUpper() == name)
        {
          found = true;
          break;
        }
      }
      return !found ? 0 : (int) Enum.Parse(typeof (FilterConstant.DocFormat), s.ToUpper());
    }

    internal static string GetDocClass(int nDocClass)
    {
      return Enum.GetName(typeof (FilterConstant.DocClass), nDocClass);
    }

    internal static int GetDocClass(string s)
    {
      bool found = false;
      foreach (string name in Enum.GetNames(typeof (FilterConstant.DocClass)))
      {
        if (s.ToUpper() == name)
        {
          found = true;
          break;
        }
      }
      if (!found)
        return 0;
      return (int) Enum.Parse(typeof (FilterConstant.DocClass), s.ToUpper());
    }

    internal static string GetMetaDataType(int nDataType)
    {
      return Enum.GetName(typeof (FilterConstant.MetadataType), nDataType);
    }
  }
}
