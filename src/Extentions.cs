/*
 * String helpers: array lookup, an email pattern test and a check for characters outside lowercase
 * letters and digits.
 */
using System.Text.RegularExpressions;
using System;

public static class Extentions {
   public static int indexOf(this string[] str, string item) {
      // Null or empty arrays give -1, like a missing item.
      if (str == null || str.Length == 0)
         return -1;

      var strList = new System.Collections.Generic.List<string>(str);
      return strList.IndexOf(item);
   }

   public static bool IsEmail(this string str) {
      string MatchEmailPattern =
         @"^[\w!#$%&'*+\-/=?\^_`{|}~]+(\.[\w!#$%&'*+\-/=?\^_`{|}~]+)*" +
            @"@" +
            @"((([\-\w]+\.)+[a-zA-Z]{2,4})|(([0-9]{1,3}\.){3}[0-9]{1,3}))\z";

      Regex rx = new Regex(MatchEmailPattern);
      return rx.Match(str).Success;
   }

   public static bool HasSpecialCharacter(this string str){
      // Uppercase letters and spaces also match, so "Abc" returns true.
      Regex rx = new Regex(@"[^a-z0-9]");
      return rx.IsMatch(str);
   }
}
