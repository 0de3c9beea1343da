/*
 * String helpers for display: camel case to spaced lower-case words, seconds to a stopwatch
 * string, and word wrapping either by character count or by measured TextMesh width. The TextMesh
 * wrapper writes trial text into the mesh and reads its renderer bounds after each word, breaking
 * over-long words first when asked.
 */
using UnityEngine;

namespace lemon
{
    public static class StringUtils
    {
        public static string CamelToText(this string camelString)
        {
            // Each character yields at most a space plus itself, so twice the length always
            // suffices; the result is cut to targetIndex at the end.
            char[] finalLetters = new char[camelString.Length * 2];
            int targetIndex = 0;

            char lastCharacter = '0';

            for (int i = 0; i < camelString.Length; i++)
            {
                char character = camelString[i];

                // Any character that is not a lowercase letter counts as upper here and gets a
                // space before it unless it comes first, so "playerScore" becomes "player score".
                bool upper = char.IsLower(character) == false;
                bool number = char.IsDigit(character) && !char.IsDigit(lastCharacter);

                if (upper || number)
                {
                    if (i != 0)
                    {
                        finalLetters[targetIndex++] = ' ';
                    }
                }

                finalLetters[targetIndex++] = char.ToLower(character);
                lastCharacter = character;
            }

            return new string(finalLetters, 0, targetIndex);
        }

        public static void SecondsToStopwatchResult(float seconds, out string result)
        {
            // Minutes, seconds and hundredths, each padded to at least two digits: 125.5 seconds
            // gives "02:05:50".
            result = Mathf.Floor(seconds / 60).ToString("00");
            result += ":" + Mathf.FloorToInt(seconds % 60).ToString("00");
            result += ":" + Mathf.FloorToInt((seconds * 100) % 100).ToString("00");
        }

        public static string WordWrapString(string val, int rowCharLimit)
        {
            string[] parts = val.Split(' ');
            string wrappedString = string.Empty;

            int charCounter = 0;
            for (int i = 0; i < parts.Length; i++)
            {
                charCounter += parts[i].Length;

                // Only word lengths count, not spaces, and the counter restarts at 0 when a word
                // opens a new row. With limit 5, "aa bb cc" gives "aa bb ", a newline, then "cc ";
                // every word keeps a trailing space.
                if (charCounter < rowCharLimit)
                {
                    wrappedString += parts[i] + " ";
                }
                else
                {
                    charCounter = 0;
                    wrappedString += System.Environment.NewLine;
                    wrappedString += parts[i] + " ";
                }
            }

            return wrappedString;
        }

        public static void WordWrapTextMesh(TextMesh textMesh, string val, float maxWidth, bool checkIfNeedToBreakWords, out int numLines)
        {
            numLines = 1;
            Renderer textRenderer = textMesh.GetComponent<Renderer>();

            // The object and renderer are forced on while measuring, then set back to these saved
            // states before returning; the wrapped text is left in textMesh.text.
            bool rendererEnabled = textRenderer.enabled;
            bool goActive = textMesh.gameObject.activeSelf;

            textMesh.gameObject.SetActive(true);
            textRenderer.enabled = true;

            string[] parts = val.Split(' ');
            string wrappedString = string.Empty;

            textMesh.text = string.Empty;

            for (int i = 0; i < parts.Length; i++)
            {
                //save old text, so we can cut of new text if we exceed max width
                wrappedString = textMesh.text;

                string part = parts[i];

                if(checkIfNeedToBreakWords)
                {
                    part = BreakPartIfNeededTextMesh(textMesh, part, maxWidth, ref numLines);
                }

                //set the new part and check the total size
                textMesh.text = (textMesh.text + part + " ");

                //oh nooos, we exceeded the max, create a new line
                if (textRenderer.bounds.extents.x > maxWidth)
                {
                    numLines++;
                    wrappedString += System.Environment.NewLine;
                    wrappedString += part + " ";
                    textMesh.text = wrappedString;
                }
            }

            textRenderer.enabled = rendererEnabled;
            textMesh.gameObject.SetActive(goActive);
        }

        static string BreakPartIfNeededTextMesh(TextMesh textMesh, string part, float maxWidth, ref int numLines)
        {
            Renderer textRenderer = textMesh.GetComponent<Renderer>();

            string storedText = textMesh.text;
            textMesh.text = part;

            if (textRenderer.bounds.extents.x > maxWidth)
            {
                string leftOver = part;
                part = string.Empty;

                while (true)
                {
                    // The prefix grows from two characters until it is too wide, then steps back
                    // one. If three characters fit, "ABCDEFG" becomes "ABC", "DEF" and "G" on
                    // separate lines, adding 2 to numLines.
                    var i = 2;
                    for (; i <= leftOver.Length; i++)
                    {
                        textMesh.text = leftOver.Substring(0, i);
                        if (textRenderer.bounds.extents.x > maxWidth)
                        {
                            i--;
                            break;
                        }
                    }

                    if (i >= leftOver.Length)
                    {
                        part += leftOver;
                        break;
                    }
                    else
                    {
                        numLines++;
                        part += leftOver.Substring(0, i) + System.Environment.NewLine;
                        leftOver = leftOver.Substring(i);
                    }
                }

                part = part.TrimEnd();
            }
            // The caller keeps appending to the mesh text, so the text saved on entry is put back.
            textMesh.text = storedText;

            return part;
        }
    }
}
