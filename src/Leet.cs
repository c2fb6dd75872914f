/*
 * Replaces letters in a string with look-alike digits and symbols, and a degree from 0 to 100
 * picks how many letters change. ToLeet is an extension-method front for Translate, which clamps
 * the degree, picks one of seven fixed bands and builds the result character by character in a
 * StringBuilder. Higher bands mostly add letters on top of lower ones, but some change how a
 * letter already handled is written, such as k. No state is shared, so calls are independent of
 * each other.
 */
using System.Text;

public static class Leet {
    /// <summary>
    /// Lets any string call text.ToLeet(n); as an extension method it can also be called on a null
    /// reference, which Translate then handles as noted there.
    /// </summary>
    public static string ToLeet(this string text, int degree = 30)
    {
        // Passes the degree through as given; clamping happens only inside Translate.
        return Translate(text, degree);
    }

    /// <summary>
    /// Bands by clamped degree are 1–16, 17–32, 33–48, 49–64, 65–80, 81–99 and exactly 100. With
    /// the default 30, "Hello" becomes "H3ll0", since only a, e, i and o change in that band.
    /// </summary>
    public static string Translate(string text, int degree = 30)
    {
        // Values above 100 become 100 and negatives become 0, so -5 returns the input untouched
        // and 250 uses the top band.
        degree = degree >= 100 ? 100 : degree <= 0 ? 0 : degree;
        // Degree 0 returns the same string reference, even when text is null; any other degree
        // reads text.Length and throws on a null text.
        if (degree == 0)
            return text;

        // The capacity is only a starting size; multi-character replacements grow the builder, so
        // the output can be longer than the input.
        StringBuilder builder = new StringBuilder(text.Length);
        // The band test runs again for every character, but degree is fixed, so every character
        // goes through the same branch.
        foreach (char ch in text)
        {
            // Lightest band: only e and E become 3, so at degree 10 "Hello" gives "H3llo".
            if (degree < 17 && degree > 0)
            {
                switch (ch)
                {
                    case 'e': builder.Append("3"); break;
                    case 'E': builder.Append("3"); break;
                    default: builder.Append(ch); break;
                }
            }
            else if (degree < 33 && degree > 16)
            {
                // The vowels a, e, i and o in either case become 4, 3, 1 and 0; u and every
                // consonant pass through unchanged.
                switch (ch)
                {
                    case 'a': builder.Append("4"); break;
                    case 'e': builder.Append("3"); break;
                    case 'i': builder.Append("1"); break;
                    case 'o': builder.Append("0"); break;
                    case 'A': builder.Append("4"); break;
                    case 'E': builder.Append("3"); break;
                    case 'I': builder.Append("1"); break;
                    case 'O': builder.Append("0"); break;
                    default: builder.Append(ch); break;
                }
            }
            else if (degree < 49 && degree > 32)
            {
                switch (ch)
                {
                    case 'a': builder.Append("4"); break;
                    case 'e': builder.Append("3"); break;
                    case 'i': builder.Append("1"); break;
                    case 'o': builder.Append("0"); break;
                    case 'A': builder.Append("4"); break;
                    case 'E': builder.Append("3"); break;
                    case 'I': builder.Append("1"); break;
                    case 'O': builder.Append("0"); break;
                    // From this band on several letters become non-ASCII symbols such as £, ¥, µ
                    // and Ð, so showing the result relies on a font that has those glyphs.
                    case 's': builder.Append("$"); break;
                    case 'S': builder.Append("$"); break;
                    case 'l': builder.Append("£"); break;
                    case 'L': builder.Append("£"); break;
                    case 'c': builder.Append("("); break;
                    case 'C': builder.Append("("); break;
                    case 'y': builder.Append("¥"); break;
                    case 'Y': builder.Append("¥"); break;
                    case 'u': builder.Append("µ"); break;
                    case 'U': builder.Append("µ"); break;
                    case 'd': builder.Append("Ð"); break;
                    case 'D': builder.Append("Ð"); break;
                    default: builder.Append(ch); break;
                }
            }
            else if (degree < 65 && degree > 48)
            {
                // Adds g, t, z and f to the letters of the band below, and treats k differently as
                // noted next.
                switch (ch)
                {
                    case 'a': builder.Append("4"); break;
                    case 'e': builder.Append("3"); break;
                    case 'i': builder.Append("1"); break;
                    case 'o': builder.Append("0"); break;
                    case 'A': builder.Append("4"); break;
                    case 'E': builder.Append("3"); break;
                    case 'I': builder.Append("1"); break;
                    case 'O': builder.Append("0"); break;
                    // Unlike the other letters, k and K are not replaced here but swap case, so
                    // "Kick" at degree 50 gives "k1(K".
                    case 'k': builder.Append("K"); break;
                    case 'K': builder.Append("k"); break;
                    case 's': builder.Append("$"); break;
                    case 'S': builder.Append("$"); break;
                    case 'g': builder.Append("9"); break;
                    case 'G': builder.Append("9"); break;
                    case 'l': builder.Append("£"); break;
                    case 'L': builder.Append("£"); break;
                    case 'c': builder.Append("("); break;
                    case 'C': builder.Append("("); break;
                    case 't': builder.Append("7"); break;
                    case 'T': builder.Append("7"); break;
                    case 'z': builder.Append("2"); break;
                    case 'Z': builder.Append("2"); break;
                    case 'y': builder.Append("¥"); break;
                    case 'Y': builder.Append("¥"); break;
                    case 'u': builder.Append("µ"); break;
                    case 'U': builder.Append("µ"); break;
                    case 'f': builder.Append("ƒ"); break;
                    case 'F': builder.Append("ƒ"); break;
                    case 'd': builder.Append("Ð"); break;
                    case 'D': builder.Append("Ð"); break;
                    default: builder.Append(ch); break;
                }
            }
            else if (degree < 81 && degree > 64)
            {
                // Adds n, w, h, v and m as stick-figure strings and replaces the k case swap; at
                // degree 70 "Hello" becomes "|-|3££0".
                switch (ch)
                {
                    case 'a': builder.Append("4"); break;
                    case 'e': builder.Append("3"); break;
                    case 'i': builder.Append("1"); break;
                    case 'o': builder.Append("0"); break;
                    case 'A': builder.Append("4"); break;
                    case 'E': builder.Append("3"); break;
                    case 'I': builder.Append("1"); break;
                    case 'O': builder.Append("0"); break;
                    // Both k and K now become the two characters | and {, replacing the case swap
                    // of the band below.
                    case 'k': builder.Append("|{"); break;
                    case 'K': builder.Append("|{"); break;
                    case 's': builder.Append("$"); break;
                    case 'S': builder.Append("$"); break;
                    case 'g': builder.Append("9"); break;
                    case 'G': builder.Append("9"); break;
                    case 'l': builder.Append("£"); break;
                    case 'L': builder.Append("£"); break;
                    case 'c': builder.Append("("); break;
                    case 'C': builder.Append("("); break;
                    case 't': builder.Append("7"); break;
                    case 'T': builder.Append("7"); break;
                    case 'z': builder.Append("2"); break;
                    case 'Z': builder.Append("2"); break;
                    case 'y': builder.Append("¥"); break;
                    case 'Y': builder.Append("¥"); break;
                    case 'u': builder.Append("µ"); break;
                    case 'U': builder.Append("µ"); break;
                    case 'f': builder.Append("ƒ"); break;
                    case 'F': builder.Append("ƒ"); break;
                    case 'd': builder.Append("Ð"); break;
                    case 'D': builder.Append("Ð"); break;
                    // The doubled backslashes are C# escapes, so N writes the three characters |,
                    // \ and | at run time; w, v and m below work the same way.
                    case 'n': builder.Append("|\\|"); break;
                    case 'N': builder.Append("|\\|"); break;
                    case 'w': builder.Append("\\/\\/"); break;
                    case 'W': builder.Append("\\/\\/"); break;
                    case 'h': builder.Append("|-|"); break;
                    case 'H': builder.Append("|-|"); break;
                    case 'v': builder.Append("\\/"); break;
                    case 'V': builder.Append("\\/"); break;
                    case 'm': builder.Append("|\\/|"); break;
                    case 'M': builder.Append("|\\/|"); break;
                    default: builder.Append(ch); break;
                }
            }
            else if (degree > 80 && degree < 100)
            {
                // Keeps every mapping of the 65–80 band and adds r, b, q and x, so this band is a
                // superset of the one below.
                switch (ch)
                {
                    case 'a': builder.Append("4"); break;
                    case 'e': builder.Append("3"); break;
                    case 'i': builder.Append("1"); break;
                    case 'o': builder.Append("0"); break;
                    case 'A': builder.Append("4"); break;
                    case 'E': builder.Append("3"); break;
                    case 'I': builder.Append("1"); break;
                    case 'O': builder.Append("0"); break;
                    case 's': builder.Append("$"); break;
                    case 'S': builder.Append("$"); break;
                    case 'g': builder.Append("9"); break;
                    case 'G': builder.Append("9"); break;
                    case 'l': builder.Append("£"); break;
                    case 'L': builder.Append("£"); break;
                    case 'c': builder.Append("("); break;
                    case 'C': builder.Append("("); break;
                    case 't': builder.Append("7"); break;
                    case 'T': builder.Append("7"); break;
                    case 'z': builder.Append("2"); break;
                    case 'Z': builder.Append("2"); break;
                    case 'y': builder.Append("¥"); break;
                    case 'Y': builder.Append("¥"); break;
                    case 'u': builder.Append("µ"); break;
                    case 'U': builder.Append("µ"); break;
                    case 'f': builder.Append("ƒ"); break;
                    case 'F': builder.Append("ƒ"); break;
                    case 'd': builder.Append("Ð"); break;
                    case 'D': builder.Append("Ð"); break;
                    case 'n': builder.Append("|\\|"); break;
                    case 'N': builder.Append("|\\|"); break;
                    case 'w': builder.Append("\\/\\/"); break;
                    case 'W': builder.Append("\\/\\/"); break;
                    case 'h': builder.Append("|-|"); break;
                    case 'H': builder.Append("|-|"); break;
                    case 'v': builder.Append("\\/"); break;
                    case 'V': builder.Append("\\/"); break;
                    case 'k': builder.Append("|{"); break;
                    case 'K': builder.Append("|{"); break;
                    // r and R both become the registered-sign symbol.
                    case 'r': builder.Append("®"); break;
                    case 'R': builder.Append("®"); break;
                    case 'm': builder.Append("|\\/|"); break;
                    case 'M': builder.Append("|\\/|"); break;
                    case 'b': builder.Append("ß"); break;
                    case 'B': builder.Append("ß"); break;
                    // Here the two cases differ: lowercase q becomes an uppercase Q, and uppercase
                    // Q becomes Q followed by a trailing mark character.
                    case 'q': builder.Append("Q"); break;
                    case 'Q': builder.Append("Q¸"); break;
                    case 'x': builder.Append(")("); break;
                    case 'X': builder.Append(")("); break;
                    default: builder.Append(ch); break;
                }
            }
            else if (degree > 99)
            {
                // Reached only at exactly 100 after clamping; adds j and uppercase P and gives q
                // and Q new symbols.
                switch (ch)
                {
                    case 'a': builder.Append("4"); break;
                    case 'e': builder.Append("3"); break;
                    case 'i': builder.Append("1"); break;
                    case 'o': builder.Append("0"); break;
                    case 'A': builder.Append("4"); break;
                    case 'E': builder.Append("3"); break;
                    case 'I': builder.Append("1"); break;
                    case 'O': builder.Append("0"); break;
                    case 's': builder.Append("$"); break;
                    case 'S': builder.Append("$"); break;
                    case 'g': builder.Append("9"); break;
                    case 'G': builder.Append("9"); break;
                    case 'l': builder.Append("£"); break;
                    case 'L': builder.Append("£"); break;
                    case 'c': builder.Append("("); break;
                    case 'C': builder.Append("("); break;
                    case 't': builder.Append("7"); break;
                    case 'T': builder.Append("7"); break;
                    case 'z': builder.Append("2"); break;
                    case 'Z': builder.Append("2"); break;
                    case 'y': builder.Append("¥"); break;
                    case 'Y': builder.Append("¥"); break;
                    case 'u': builder.Append("µ"); break;
                    case 'U': builder.Append("µ"); break;
                    case 'f': builder.Append("ƒ"); break;
                    case 'F': builder.Append("ƒ"); break;
                    case 'd': builder.Append("Ð"); break;
                    case 'D': builder.Append("Ð"); break;
                    case 'n': builder.Append("|\\|"); break;
                    case 'N': builder.Append("|\\|"); break;
                    case 'w': builder.Append("\\/\\/"); break;
                    case 'W': builder.Append("\\/\\/"); break;
                    case 'h': builder.Append("|-|"); break;
                    case 'H': builder.Append("|-|"); break;
                    case 'v': builder.Append("\\/"); break;
                    case 'V': builder.Append("\\/"); break;
                    case 'k': builder.Append("|{"); break;
                    case 'K': builder.Append("|{"); break;
                    case 'r': builder.Append("®"); break;
                    case 'R': builder.Append("®"); break;
                    case 'm': builder.Append("|\\/|"); break;
                    case 'M': builder.Append("|\\/|"); break;
                    case 'b': builder.Append("ß"); break;
                    case 'B': builder.Append("ß"); break;
                    // Both j and J become two characters, an underscore and a bar.
                    case 'j': builder.Append("_|"); break;
                    case 'J': builder.Append("_|"); break;
                    // Only uppercase P is mapped; lowercase p falls to the default and is copied,
                    // so "Jump" gives "_|µ|\/|p" in this band.
                    case 'P': builder.Append("|°"); break;
                    // q becomes ¶ and Q becomes ¶ plus the same trailing mark used for Q in the
                    // band below.
                    case 'q': builder.Append("¶"); break;
                    case 'Q': builder.Append("¶¸"); break;
                    case 'x': builder.Append(")("); break;
                    case 'X': builder.Append(")("); break;
                    // Digits, spaces, punctuation and any letter not listed are appended as they
                    // are, as in every band.
                    default: builder.Append(ch); break;
                }
            }
        }
        // Returns the built text; an empty input gives an empty result at any degree.
        return builder.ToString();
    }
}
