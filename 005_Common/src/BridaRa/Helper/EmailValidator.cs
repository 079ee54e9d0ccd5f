/*
 * Checks a string of e-mail addresses separated by semicolons, commas or spaces, optionally
 * allowing at most one. Each address needs a single @ with text before it and a dotted domain
 * after it.
 */
using System;
using System.Linq;

namespace BridaRa.Helper
{
    public static class EmailValidator
    {
        public static bool IsEmailVaild(string emailList, bool single)
        {
            bool isValid = true;

            // Empty pieces are dropped, so an empty or separator-only string yields no addresses
            // and the result stays true.
            var emailAddresses = emailList.Split(new char[] { ';', ',', ' ' }, StringSplitOptions.RemoveEmptyEntries);

            if (single == true)
            {
                if (emailAddresses.Count() > 1)
                {
                    isValid = false;
                }
            }

            foreach (var email in emailAddresses)
            {
                if (email.Contains("@") && email.Split(new char[] { '@' }).Count() == 2)
                {
                    var firstSplit = email.IndexOf('@');

                    var leftSide = email.Substring(0, firstSplit);
                    // The right side keeps the @, so its domain starts at index 1.
                    var rightSide = email.Substring(firstSplit);

                    if (leftSide.Length > 0 && rightSide.Length > 3 &&
                        rightSide.Contains(".") && 
                        rightSide[rightSide.Length -1] != '.' &&
                        rightSide[1] != '.' )
                    {
                        // valid;
                    }
                    else
                    {
                        isValid = false;
                    }
                }
                else
                {
                    isValid = false;
                }
            }

            return isValid;
        }
    }
}
