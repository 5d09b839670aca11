/*
 * Splits a comma-separated contact string into contact and description pairs while ignoring commas
 * inside brackets. ParseContactListIntoChunks cuts the text at commas outside brackets, and
 * ParseContactList then treats a trailing bracketed part of each chunk as its description. Both
 * are lazy iterators, so parsing happens as the caller enumerates.
 */
using System;
using System.Collections.Generic;
using Garvelix.Mapping;

namespace Garvelix.Aviation
{
    public class AirfieldContact
    {
        private string contact;
        private string description;

        internal AirfieldContact (string contact, string description)
        {
            this.contact = contact;
            this.description = description;
        }

        public string Contact
        {
            get { return this.contact; }
        }

        public string Description
        {
            get { return this.description; }
        }

        public static IEnumerable<AirfieldContact> ParseContactList (string contactList)
        {
            foreach (string data in ParseContactListIntoChunks (contactList))
            {
                // Example: in "Tower 123 (ops)" the " (" is at index 9, so startIndex 10 points at
                // the bracket, giving description "ops" and contact "Tower 123". Empty chunks are
                // dropped.
                if (data.Length >= 4 && data.IndexOf (" (") != -1 && data[data.Length - 1] == ')')
                {
                    int startIndex = data.LastIndexOf (" (") + 1;
                    string description = data.Substring (startIndex + 1, data.Length - startIndex - 2);
                    yield return new AirfieldContact (data.Substring (0, startIndex).Trim (), description.Trim ());
                }
                else
                {
                    if (data.Length > 0)
                    {
                        yield return new AirfieldContact (data, string.Empty);
                    }
                }
            }
            yield break;
        }

        private static IEnumerable<string> ParseContactListIntoChunks (string contactList)
        {
            int searchIndex = 0;
            int commaPosition = contactList.IndexOf (',', searchIndex);

            while (commaPosition != -1)
            {
                if (!IsCharacterWithinBrackets (contactList, commaPosition))
                {
                    string data = contactList.Substring (searchIndex, commaPosition - searchIndex);
                    data = data.Trim ();

                    yield return data;

                    searchIndex = commaPosition + 1;
                }

                // After the last comma, the text remaining from the last split point is yielded,
                // so "A, B (x, y)" gives "A" and "B (x, y)".
                commaPosition = contactList.IndexOf (',', commaPosition + 1);

                if (commaPosition == -1)
                {
                    string data = contactList.Substring (searchIndex, contactList.Length - searchIndex);
                    data = data.Trim ();

                    yield return data;
                }
            }

            // With no comma at all the whole string is yielded untrimmed, unless it is empty.
            if (contactList.IndexOf (',') == -1 && contactList.Length > 0)
            {
                yield return contactList;
            }
        }

        private static bool IsCharacterWithinBrackets (string contactList, int commaPosition)
        {
            // Only the nearest '(' and ')' before the comma are compared, so the comma counts as
            // bracketed when an opening bracket has not yet been closed.
            int leftBracketPosition = contactList.LastIndexOf ('(', commaPosition);

            if (leftBracketPosition != -1)
            {
                int rightBracketPosition = contactList.LastIndexOf (')', commaPosition);

                if (rightBracketPosition == -1 || rightBracketPosition < leftBracketPosition)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
