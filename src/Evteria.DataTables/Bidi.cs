/*
 * Converts text that mixes Hebrew with other characters from logical order into display order, but
 * only when the default encoding reports Windows code page 1255; otherwise both converting methods
 * return their input unchanged. RearrangeHebrewInString only reverses each run of Hebrew letters
 * in place. ConvertHebString handles each line on its own: prvGetNextSegment cuts the line into
 * Hebrew and non-Hebrew segments, symbols at segment borders are moved, brackets in Hebrew
 * segments are mirrored, Hebrew segments are reversed, English segments get spacing and sign
 * adjustments, and the segments are joined from last to first. Characters in
 * prvIsCharShiftNumeric's set are neutral and join either kind of run.
 */
using System;
using System.Text;
using System.Collections.Generic;


namespace Evteria.DataTables
{
  //====================================================
  internal static class Bidi
  {
    //------------------------------------------------
    private const char ALEF = 'א';
    /// <summary>
    /// Alef and tav bound the range prvIsHebChar tests, inclusive, so the final letter forms that
    /// lie between them also count as Hebrew.
    /// </summary>
    private const char TAF = 'ת';

    private const int GCP_REORDER = 0x0002;
    private const int KLF_REORDER = 0x00000008;
    private enum enKeyboardLanguage
    {
      eKL_Hebrew = 0x040D040D,
      eKL_English = 0x04090409,
    }

    //------------------------------------------------
    public enum enHebrewProps
    {
      /// <summary>
      /// Results of GetStringHebrewProps: Hebrew letters with no other non-neutral character,
      /// Hebrew letters mixed with such characters, or no Hebrew letter at all.
      /// </summary>
      eHP_OnlyHebrew,
      eHP_MixedHebrew,
      eHP_NoHebrew
    }
     
    //------------------------------------------------
    private enum enLanguage
    {
      eL_English,
      eL_Hebrew,
      eL_Dutch,
      eL_German,
      eL_French,
      eL_Itanlian,
      eL_Spanish,
      eL_Portuguese,
      eL_Danish,
      eL_Swedish,
      eL_Norwegain,
      eL_Turkish,
      eL_Finnish,
      eL_Polish,
      eL_Greek,
      eL_Hungarian,
      eL_Czech,
      eL_Slovene,
      eL_Russian,
      eL_Chinese,
      eL_Thai,
      eL_ChineseTaiwan,
      eL_Bulgarian,
      eL_Japanese,
      eL_Korean
    }
    //------------------------------------------------
    public static bool IsHebrewWindows()
    {
      // Both RearrangeHebrewInString and ConvertHebString check this first and return their input
      // untouched when it is false.
      return (System.Text.Encoding.Default.WindowsCodePage == 1255);
    }
    //------------------------------------------------
    public static string RearrangeHebrewInString(string pString)
    {
      if (IsHebrewWindows())
      {
        int idx;
        int i = 0;
        int y = 0;
        int z = 0;
        int numOfSpaces = 0;
        if (pString.Length == 0) return "";
        // A string without Hebrew letters is returned as the same instance, with no copy made.
        if (GetStringHebrewProps(pString) == enHebrewProps.eHP_NoHebrew) return pString;
        char[] chars = pString.ToCharArray();
        char[] arrangedChars = new char[chars.Length];
        // Non-Hebrew characters are copied to the same position, and each run of Hebrew letters
        // with the spaces between them is written back reversed over the same positions. Example:
        // "ab אבג d" copies "ab ", reverses indices 3..5 to "גבא", then copies " d".
        for (idx = 0; idx < chars.Length; idx++)
        {
          // A Hebrew letter in the last position is a run of one and needs no reversal.
          if (!prvIsHebChar(chars[idx]) || idx == chars.Length - 1)
          {
            arrangedChars[idx] = chars[idx];
            continue;
          }
          else
          {
            i = idx;
            // Spaces extend the run but are counted, any other non-Hebrew character ends it, and
            // each later Hebrew letter clears the count, so only the spaces trailing the run stay
            // counted.
            for (; i < chars.Length; i++)
            {
              if (' ' == chars[i])
                numOfSpaces++;
              else if (!prvIsHebChar(chars[i]))
                break;
              else
                numOfSpaces = 0;
            }
            // i points one past the run. Stepping back over the trailing spaces leaves them out of
            // the reversal, so the following iterations copy them unchanged.
            i = i - 1 - numOfSpaces; //Remove Bidi from spaces we jumped
            y = idx;
            z = i;
            for (; z >= idx; z--)
            {
              arrangedChars[y] = chars[z];
              y++;
            }

            //Set idx to last char
            idx = i;
          }

        }
        return new string(arrangedChars);

      }
      else
        return pString;
    }
    //------------------------------------------------
    public static enHebrewProps GetStringHebrewProps(string pSrc)
    {
      enHebrewProps propsInString = enHebrewProps.eHP_NoHebrew;
      int hebStringLen = 0;
      int engStringLen = 0;
      char[] src = pSrc.ToCharArray();

      // Any character outside both sets, such as a digit or a Latin letter, counts as non-Hebrew,
      // and neutral symbols including space count toward neither. Example: "שלום!" is OnlyHebrew,
      // "שלום 12" is MixedHebrew, and an empty string is NoHebrew.
      foreach (char c in src)
      {
        if (prvIsHebChar(c))
          hebStringLen++;
        else if (!prvIsCharShiftNumeric(c))
          engStringLen++;
      }

      if (hebStringLen > 0)
      {
        if (engStringLen > 0)
          propsInString = enHebrewProps.eHP_MixedHebrew;
        else
          propsInString = enHebrewProps.eHP_OnlyHebrew;
      }

      return propsInString;

    }
    //------------------------------------------------
    public static string ConvertHebString(string pSrc)
    {

      // Each line is converted on its own and rejoined with '\n'. A '\r' before the break stays at
      // the end of its line and is handled as a non-Hebrew character.
      if(IsHebrewWindows())
      {
        char delimiter = '\n';
        string[] lines = pSrc.Split('\n');
        for (int i = 0; i < lines.Length; i++)
          lines[i] = prvConvertString(lines[i]);

        return String.Join(delimiter.ToString(), lines);
      }
      else
        return pSrc;

    }
    //------------------------------------------------
    private static string prvConvertString(string pSrcStr)
    {
      if (pSrcStr.Length == 0) return pSrcStr;
      int i = 0;
      int numOfSegments = 0;
      tySegment seg;
      List<tySegment> segments = new List<tySegment>();

      // The segments together cover the whole line, and each one has at least one character, so i
      // always advances.
      while (i < pSrcStr.Length)
      {
        seg = prvGetNextSegment(pSrcStr, i);
        segments.Add(seg);
        numOfSegments++;
        i = i + seg.Txt.Length;
      }

      // tySegment is a struct, so this array holds independent copies. Edits below go to
      // convertedSegments, while segments keeps the original texts that the following loops read.
      tySegment[] convertedSegments = new tySegment[segments.Count];
      numOfSegments = 0;
      foreach (tySegment seg1 in segments)
        convertedSegments[numOfSegments++] = seg1;

      //Fix symbols that are under Hebrew and should be over
      for (int s = 0; s < segments.Count; s++)
      {
        // When the original text of the previous segment ends in a neutral symbol other than
        // space, that symbol moves to the front of this segment. Example: "שלום!abc" splits into
        // "שלום!" and "abc", which become "שלום" and "!abc".
        if (s > 0)
        {
          if (segments[s - 1].Txt.Length > 0)
          {
            char charToSwap = segments[s - 1].Txt[segments[s - 1].Txt.Length - 1];
            if (prvIsCharShiftNumeric(charToSwap) && charToSwap != ' ')
            {
              convertedSegments[s].Txt = convertedSegments[s].Txt.Insert(0, charToSwap.ToString());
              convertedSegments[s - 1].Txt = convertedSegments[s - 1].Txt.Remove(convertedSegments[s - 1].Txt.Length - 1);
            }
          }
        }
      }

      //Swap brackets first
      for (int s = 0; s < segments.Count; s++)
        if (segments[s].Lang == enLanguage.eL_Hebrew && convertedSegments[s].Txt.Length > 0)
          convertedSegments[s].Txt = prvSwapBrackets(convertedSegments[s].Txt);

      // Hebrew segments are reversed character by character. Their brackets were mirrored just
      // above, so each bracket still closes the right way after the reversal.
      for (int s = convertedSegments.Length - 1; s >= 0; s--)
      {
        if (convertedSegments[s].Lang == enLanguage.eL_Hebrew)
        {
          convertedSegments[s].Txt = prvInvertString(convertedSegments[s].Txt);
        }
        else
        {
          // The first segment ends up at the end of the output. A leading symbol before a number
          // moves behind it, e.g. "-5 " becomes " 5-".
          if (s == 0)
          {
            convertedSegments[s].Txt = prvHandleLastEngSegment(convertedSegments[s].Txt);
          }

          // Trailing spaces move to the front only for English segments that have at least two
          // more segments after them.
          if (s + 1 < segments.Count - 1)
          {
            convertedSegments[s].Txt = prvInvertEngString(convertedSegments[s].Txt);
          }
        }
      }

      StringBuilder sb = new StringBuilder();

      // This must run before the loop below: it strips the trailing neutral characters from the
      // last segment and returns them in reverse order, to be written first.
      sb.Append(prvHandleLeftEngControls(ref convertedSegments));
      // Segments are appended from last to first, so the start of the logical line lands at the
      // end of the result.
      for (int s = convertedSegments.Length - 1; s >= 0; s--)
      {
        sb.Append(convertedSegments[s].Txt);
      }

      return sb.ToString();

    }
    //------------------------------------------------
    private static string prvHandleLeftEngControls(ref tySegment[] pSegments)
    {

      // A line of one segment, or one whose last segment is Hebrew, is left alone and contributes
      // nothing.
      if (pSegments.Length == 1) return "";
      if (pSegments[pSegments.Length - 1].Lang != enLanguage.eL_English) return "";

      string strForHandle = pSegments[pSegments.Length - 1].Txt;
      char[] charsToSearch = strForHandle.ToCharArray();
      int numToRemove = strForHandle.Length;
      StringBuilder sb = new StringBuilder();

      // The scan goes from the end and stops at the first non-neutral character. Example: a last
      // segment "abc.)" returns ")." and becomes "abc". If every character is neutral, the segment
      // becomes empty.
      for (int i = charsToSearch.Length - 1; i >= 0; i--)
      {
        if (!prvIsCharShiftNumeric(charsToSearch[i])) break;

        numToRemove--;
        sb.Append(charsToSearch[i]);

      }

      pSegments[pSegments.Length - 1].Txt = strForHandle.Remove(numToRemove);
      return sb.ToString();

    }
    //------------------------------------------------
    private static string prvHandleLastEngSegment(string pStr)
    {
      // Only a trimmed text made of one neutral symbol followed by digits is changed. The trailing
      // spaces go first, the symbol moves after the digits, and Trim drops any leading spaces. A
      // text of only spaces is returned unchanged.
      string trimmedStr = pStr.TrimEnd(); // Finds the spaces that were after the word
      if (trimmedStr.Length == 0)
        return pStr;

      int numOfSpaces = pStr.Length - trimmedStr.Length;
      trimmedStr = pStr.Trim();
      char[] chars = trimmedStr.ToCharArray();

      // prvIsNumeric accepts an empty rest, so a lone symbol such as "- " becomes " -".
      if (prvIsCharShiftNumeric(chars[0]) && prvIsNumeric(trimmedStr.Substring(1)))
        pStr = new string(' ', numOfSpaces) + trimmedStr.Substring(1) + chars[0].ToString();

      return pStr;
    }
    //------------------------------------------------
    private static tySegment prvGetNextSegment(string pStr, int pStart)
    {
      tySegment seg = new tySegment();
      // An empty string, or a start at or past the end, yields an empty English segment.
      if (pStr.Length == 0 || pStart >= pStr.Length)
      {
        seg.Txt = "";
        seg.Lang = enLanguage.eL_English;
        return seg;
      }

      bool foundOther;
      bool foundLanguage;
      char[] chars = pStr.ToCharArray();
      foundLanguage = false;

      // The language comes from the first character that is not neutral. If only neutral
      // characters remain, the segment is English.
      for (int i = pStart; i < chars.Length && !foundLanguage; i++)
      {
        if (prvIsCharShiftNumeric(chars[i]))
        {
          if (i >= chars.Length - 1)
          {
            seg.Lang = enLanguage.eL_English;
            foundLanguage = true;
          }
        }
        else
        {
          if (prvIsHebChar(chars[i]))
            seg.Lang = enLanguage.eL_Hebrew;
          else
            seg.Lang = enLanguage.eL_English;

          foundLanguage = true;
        }
      }

      StringBuilder sb = new StringBuilder();
      foundOther = false;
      // A Hebrew segment takes Hebrew letters and neutral characters and stops at the first other
      // character, such as a digit or Latin letter. An English segment takes everything up to the
      // next Hebrew letter. Leading neutral characters therefore join whichever run follows them:
      // "שלום, abc" gives "שלום, " then "abc".
      if (seg.Lang == enLanguage.eL_Hebrew)
      {
        for (int i = pStart; i < chars.Length && !foundOther; i++)
        {
          foundOther = !prvIsHebChar(chars[i]) && !prvIsCharShiftNumeric(chars[i]);
          if (!foundOther)
            sb.Append(chars[i]);
        }
      }
      else
      {
        for (int i = pStart; i < chars.Length && !foundOther; i++)
        {
          foundOther = prvIsHebChar(chars[i]);
          if (!foundOther)
            sb.Append(chars[i]);
        }
      }

      seg.Txt = sb.ToString();

      return seg;
    }
    //------------------------------------------------
    private static string prvSwapBrackets(string pSrc)
    {
      // Each of the four bracket pairs is swapped with its partner, and all other characters are
      // kept.
      char[] chars = pSrc.ToCharArray();
      for (int i = 0; i < chars.Length; i++)
      {
        switch (chars[i])
        {
          case '<':
            chars[i] = '>';
            break;
          case '>':
            chars[i] = '<';
            break;
          case '(':
            chars[i] = ')';
            break;
          case ')':
            chars[i] = '(';
            break;
          case '{':
            chars[i] = '}';
            break;
          case '}':
            chars[i] = '{';
            break;
          case '[':
            chars[i] = ']';
            break;
          case ']':
            chars[i] = '[';
            break;
          default:
            continue;
        }
      }

      return new string(chars);

    }
    //------------------------------------------------
    private static bool prvIsHebChar(char pChar)
    {
      return (pChar >= ALEF && pChar <= TAF);
    }
    //------------------------------------------------
    private static bool prvIsCharShiftNumeric(char pChar) // !@#$%^&*()+-=\/.,;:"'{}[]<`?>~|
    {
      // Space and ASCII punctuation are neutral. Digits, letters, '_', tab and '\r' are not.
      return (pChar == '!' || pChar == ' ' || pChar == '@' || pChar == '#' || pChar == '$' || pChar == '%' ||
        pChar == '^' || pChar == '&' || pChar == '*' || pChar == '(' || pChar == ')' || pChar == '+' ||
        pChar == '-' || pChar == '=' || pChar == '\\' || pChar == '/' || pChar == '.' || pChar == ',' ||
        pChar == ';' || pChar == ':' || pChar == '\"' || pChar == '\'' || pChar == '{' || pChar == '}' ||
        pChar == '[' || pChar == ']' || pChar == '<' || pChar == '`' || pChar == '?' || pChar == '>' ||
        pChar == '~' || pChar == '|');
    }
    //------------------------------------------------
    private static string prvInvertString(string pStr)
    {
      char[] chars = pStr.ToCharArray();
      System.Array.Reverse(chars);
      return new string(chars);
    }
    //------------------------------------------------
    private static string prvInvertEngString(string pStr) //Inverts strings with right spaces in the end
    {
      // No characters are reversed here; only the trailing spaces move to the front, e.g. "abc  "
      // becomes "  abc".
      string trimmedStr = pStr.TrimEnd(); // Finds the spaces that were after the word
      if (trimmedStr.Length < pStr.Length)
        pStr = new string(' ', pStr.Length - trimmedStr.Length) +
          trimmedStr; // Moves them to the beginning, since string invert

      return pStr;
    }
    //------------------------------------------------
    private static bool prvIsNumeric(string pStr)
    {
      char[] chars = pStr.ToCharArray();
      short shortConverter = 0;

      foreach (char c in chars)
      {
        // Each character must parse on its own as a short, as ASCII digits do. An empty string
        // returns true.
        if (!short.TryParse(c.ToString(), out shortConverter))
          return false;
      }

      return true;

    }
    
    //------------------------------------------------
    private struct tySegment
    {
      /// <summary>
      /// Txt is the segment text, and Lang is the language prvGetNextSegment chose for it.
      /// </summary>
      public string Txt;
      public enLanguage Lang;
    }
  }
}
