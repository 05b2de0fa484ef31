/*
 * Reads numbers and flags out of a char buffer made of tagged sections, each a tag followed by a
 * quoted value in which records are split by '#' and the fields of a record by ';'.
 * FindInfoIndexesForTag finds the quoted span of one section. The record parsers then walk that
 * span with ParseInt, ParseFloat and ParseBool, each of which takes a position and returns the
 * position after what it read, and SkipAllSeparatorChars steps over the ';' after each field. Most
 * record parsers write into a caller-owned list through a ref counter, so repeated calls append
 * after the entries already counted and reuse list slots that already exist. A missing tag gives a
 * -1 span, so the record loops do not run.
 */
using UnityEngine;

using System.Collections.Generic;

namespace ValbeZo {
    /// <summary>
    /// Holds no state. Every helper takes the buffer, its valid length and a position, so any
    /// parser can call these helpers in any order. None of the helpers assigns a new array to the
    /// buffer, even though it is passed by ref.
    /// </summary>
    static class PsCaParserHelpers {
        /// <summary>
        /// Maps only '0' to '9' onto their values. Any other char, including non-ASCII digits,
        /// returns false and leaves digit at -1.
        /// </summary>
        static bool IsDigit(char c, out int digit) {
            bool isDigit = false;
            digit = -1;
            if (c == '0') {
                isDigit = true;
                digit = 0;
            } else if (c == '1') {
                isDigit = true;
                digit = 1;
            } else if (c == '2') {
                isDigit = true;
                digit = 2;
            } else if (c == '3') {
                isDigit = true;
                digit = 3;
            } else if (c == '4') {
                isDigit = true;
                digit = 4;
            } else if (c == '5') {
                isDigit = true;
                digit = 5;
            } else if (c == '6') {
                isDigit = true;
                digit = 6;
            } else if (c == '7') {
                isDigit = true;
                digit = 7;
            } else if (c == '8') {
                isDigit = true;
                digit = 8;
            } else if (c == '9') {
                isDigit = true;
                digit = 9;
            }
            return isDigit;
        }

        static bool IsMinus(char c) {
            return c == '-';
        }

        static bool IsPoint(char c) {
            return c == '.';
        }

        /// <summary>
        /// Returns the index of the first charToFind at or after curIndex, or curDataLength when
        /// there is none. If curIndex already holds charToFind, it is returned unchanged, and chars
        /// at or past curDataLength are never read.
        /// </summary>
        public static int FindNextChar(ref char[] array, int curDataLength, int curIndex, char charToFind) {
            while (curIndex < curDataLength && array[curIndex] != charToFind) {
                ++curIndex;
            }
            return curIndex;
        }

        /// <summary>
        /// Returns the first index at or after curIndex that is not separator, capped at
        /// curDataLength. A run of separators is skipped as one, so an empty field does not keep
        /// its place: after '5' in '5;;3', the next read lands on '3'.
        /// </summary>
        public static int SkipAllSeparatorChars(ref char[] array, int curDataLength, int curIndex, char separator) {
            while (curIndex < curDataLength && array[curIndex] == separator) {
                ++curIndex;
            }
            return curIndex;
        }

        /// <summary>
        /// Reads an optional '-' and then as many ASCII digits as follow, and returns the index of
        /// the first char not consumed. For example, starting at '-' in '-42;' it returns the index
        /// of ';' with result -42 and wasParsed true. A start out of range, such as the -1 that
        /// FindInfoIndexesForTag gives for a missing tag, reads nothing and returns that start
        /// unchanged.
        /// </summary>
        public static int ParseInt(ref char[] array, int curDataLength, int curCharIndex, out int result, out bool wasParsed) {
            result = 0;
            wasParsed = false;
            if (curCharIndex < curDataLength && curCharIndex >= 0) {
                bool hasMinus = IsMinus(array[curCharIndex]);
                // A lone '-' is still consumed: the index moves past it while result stays 0 and
                // wasParsed stays false.
                if (hasMinus) {
                    ++curCharIndex;
                }
                int digit = 0;
                // Each digit shifts the total one decimal place, so '427' builds 4, then 42, then
                // 427. No range check is made, so under default unchecked arithmetic a digit run
                // past the int range wraps.
                while (curCharIndex < curDataLength && IsDigit(array[curCharIndex], out digit)) {
                    wasParsed = true;
                    result = result * 10 + digit;
                    ++curCharIndex;
                }
                // The digits are summed as a positive value and negated only at the end, so '-0'
                // gives 0.
                if (hasMinus) {
                    result *= -1;
                }
            }
            return curCharIndex;
        }

        /// <summary>
        /// Parses the integer part with ParseInt and then, if a '.' follows, adds each fraction
        /// digit divided by a growing power of ten. Only integer-part digits set wasParsed, so '.5'
        /// gives 0.5 with wasParsed false, while '3.' gives 3 with wasParsed true and stops after
        /// the point. Exponent forms are not read.
        /// </summary>
        public static int ParseFloat(ref char[] array, int curDataLength, int curCharIndex, out float result, out bool wasParsed) {
            // The sign is recorded before ParseInt consumes it, because an integer part of zero
            // loses the sign: for '-0.25', ParseInt returns 0, not a negative number.
            bool isNegative = curCharIndex < curDataLength && curCharIndex >= 0 && IsMinus(array[curCharIndex]);
            int intResult = 0;
            curCharIndex = ParseInt(ref array, curDataLength, curCharIndex, out intResult, out wasParsed);
            result = intResult;
            // The bounds check is needed because ParseInt returns an out-of-range start, such as
            // -1, unchanged.
            bool hasPoint = curCharIndex >= 0 && curCharIndex < curDataLength && array[curCharIndex] == '.';
            if (hasPoint) {
                ++curCharIndex;
                int digit = 0;
                // A negative divider makes each fraction digit move a negative value further from
                // zero. For '-1.25' the value goes -1, then -1 + 2/-10 = -1.2, then -1.2 + 5/-100
                // = -1.25. For '-0.25' the recorded sign picks -10 even though the integer part is
                // 0.
                float divider = result >= 0 && !isNegative ? 10 : -10;
                while (curCharIndex < curDataLength && IsDigit(array[curCharIndex], out digit)) {
                    result += digit / divider;
                    divider *= 10;
                    ++curCharIndex;
                }
            }
            return curCharIndex;
        }

        /// <summary>
        /// Booleans travel as integers. Only a parsed value of exactly 1 gives true; 0, 2, -1 or an
        /// absent value all give false. wasParsed tells a written 0 apart from an absent value.
        /// </summary>
        public static int ParseBool(ref char[] array, int curDataLength, int curCharIndex, out bool result, out bool wasParsed) {
            int boolResInt;
            int newIndex = ParseInt(ref array, curDataLength, curCharIndex, out boolResInt, out wasParsed);
            result = boolResInt == 1 ? true : false;
            return newIndex;;
        }


        /// <summary>
        /// Reads every '#'-separated blob record in the tagged section into listToSave, starting at
        /// slot parsedInfoCount and advancing the counter once per record. The fields come in a
        /// fixed order: id, ownerId, colorId, shipType, mass, position x and y, radius, angle,
        /// isInvisible, isMagnetActive, magnetRadius, isImmortal, electricFieldRadius,
        /// isUnderElectricShock, flashingCoopColor, coopTeamColor and isUnderSlowDebuff. Because
        /// empty fields collapse, a field can only be left out at the end of a record.
        /// </summary>
        public static void ParseBlobsInfo(ref char[] charArray, int curDataLength, ref char[] tagChars, List<PsUpdateGameZoneInfo.BlobInfo> listToSave, ref int parsedInfoCount) {
            int startIndex, endIndex;
            FindInfoIndexesForTag(ref charArray, curDataLength, ref tagChars, out startIndex, out endIndex);
            
            int curParsingPosition = startIndex;
            while (curParsingPosition < endIndex) {
                // The counter is raised first, so listIndex is this record's slot. A new BlobInfo
                // is added only when the list holds exactly that many entries; otherwise an
                // earlier slot is reused.
                ++parsedInfoCount;
                int listIndex = parsedInfoCount - 1;
                if (listToSave.Count == listIndex) {
                    listToSave.Add(new PsUpdateGameZoneInfo.BlobInfo());
                }
                // Reset clears values left in a reused slot. The fields below are written only
                // when parsed, so any field that is absent keeps its Reset value.
                listToSave[listIndex].Reset();
                
                int intRes;
                float floatRes;
                bool boolRes, wasParsed;
                
                //parsing init values
                curParsingPosition = ParseInt(ref charArray, curDataLength, curParsingPosition, out intRes, out wasParsed);
                curParsingPosition = SkipAllSeparatorChars(ref charArray, curDataLength, curParsingPosition, ';');
                // id is stored even when it is absent, in which case it reads 0. Every later field
                // is written only when its own parse succeeds.
                listToSave[listIndex].id = intRes;
                
                curParsingPosition = ParseInt(ref charArray, curDataLength, curParsingPosition, out intRes, out wasParsed);
                curParsingPosition = SkipAllSeparatorChars(ref charArray, curDataLength, curParsingPosition, ';');
                if (wasParsed) {
                    listToSave[listIndex].ownerId = intRes;
                }
                
                curParsingPosition = ParseInt(ref charArray, curDataLength, curParsingPosition, out intRes, out wasParsed);
                curParsingPosition = SkipAllSeparatorChars(ref charArray, curDataLength, curParsingPosition, ';');
                if (wasParsed) {
                    listToSave[listIndex].colorId = intRes;
                }
                
                curParsingPosition = ParseInt(ref charArray, curDataLength, curParsingPosition, out intRes, out wasParsed);
                curParsingPosition = SkipAllSeparatorChars(ref charArray, curDataLength, curParsingPosition, ';');
                if (wasParsed) {
                    listToSave[listIndex].shipType = intRes;
                }
                
                curParsingPosition = ParseInt(ref charArray, curDataLength, curParsingPosition, out intRes, out wasParsed);
                curParsingPosition = SkipAllSeparatorChars(ref charArray, curDataLength, curParsingPosition, ';');
                if (wasParsed) {
                    listToSave[listIndex].mass = intRes;
                }
                
                Vector2 pos;
                curParsingPosition = ParseFloat(ref charArray, curDataLength, curParsingPosition, out floatRes, out wasParsed);
                curParsingPosition = SkipAllSeparatorChars(ref charArray, curDataLength, curParsingPosition, ';');
                pos.x = floatRes;
                
                // A separate flag keeps the x result intact, so the position is stored if either
                // coordinate was read. A coordinate that is absent then reads as 0.
                bool wasParsedAsFloat;
                curParsingPosition = ParseFloat(ref charArray, curDataLength, curParsingPosition, out floatRes, out wasParsedAsFloat);
                curParsingPosition = SkipAllSeparatorChars(ref charArray, curDataLength, curParsingPosition, ';');
                pos.y = floatRes;
                bool hasPos = wasParsed || wasParsedAsFloat;
                if (hasPos) {
                    listToSave[listIndex].positionDelta = pos;
                }
                
                curParsingPosition = ParseFloat(ref charArray, curDataLength, curParsingPosition, out floatRes, out wasParsed);
                curParsingPosition = SkipAllSeparatorChars(ref charArray, curDataLength, curParsingPosition, ';');
                if (wasParsed) {
                    listToSave[listIndex].radius = floatRes;
                }
            
                curParsingPosition = ParseFloat(ref charArray, curDataLength, curParsingPosition, out floatRes, out wasParsed);
                curParsingPosition = SkipAllSeparatorChars(ref charArray, curDataLength, curParsingPosition, ';');
                if (wasParsed) {
                    listToSave[listIndex].angle = floatRes;
                }
                
                // ParseBool maps only 1 to true, so for this flag and the later ones any other
                // written number stores false.
                curParsingPosition = ParseBool(ref charArray, curDataLength, curParsingPosition, out boolRes, out wasParsed);
                curParsingPosition = SkipAllSeparatorChars(ref charArray, curDataLength, curParsingPosition, ';');
                if (wasParsed) {
                    listToSave[listIndex].isInvisible = boolRes;
                }
                
                curParsingPosition = ParseBool(ref charArray, curDataLength, curParsingPosition, out boolRes, out wasParsed);
                curParsingPosition = SkipAllSeparatorChars(ref charArray, curDataLength, curParsingPosition, ';');
                if (wasParsed) {
                    listToSave[listIndex].isMagnetActive = boolRes;
                }
                
                curParsingPosition = ParseFloat(ref charArray, curDataLength, curParsingPosition, out floatRes, out wasParsed);
                curParsingPosition = SkipAllSeparatorChars(ref charArray, curDataLength, curParsingPosition, ';');
                if (wasParsed) {
                    listToSave[listIndex].magnetRadius = floatRes;
                }
                
                curParsingPosition = ParseBool(ref charArray, curDataLength, curParsingPosition, out boolRes, out wasParsed);
                curParsingPosition = SkipAllSeparatorChars(ref charArray, curDataLength, curParsingPosition, ';');
                if (wasParsed) {
                    listToSave[listIndex].isImmortal = boolRes;
                }
                
                curParsingPosition = ParseFloat(ref charArray, curDataLength, curParsingPosition, out floatRes, out wasParsed);
                curParsingPosition = SkipAllSeparatorChars(ref charArray, curDataLength, curParsingPosition, ';');
                if (wasParsed) {
                    listToSave[listIndex].electricFieldRadius = floatRes;
                }
                
                curParsingPosition = ParseBool(ref charArray, curDataLength, curParsingPosition, out boolRes, out wasParsed);
                curParsingPosition = SkipAllSeparatorChars(ref charArray, curDataLength, curParsingPosition, ';');
                if (wasParsed) {
                    listToSave[listIndex].isUnderElectricShock = boolRes;
                }
                
                curParsingPosition = ParseInt(ref charArray, curDataLength, curParsingPosition, out intRes, out wasParsed);
                curParsingPosition = SkipAllSeparatorChars(ref charArray, curDataLength, curParsingPosition, ';');
                if (wasParsed) {
                    listToSave[listIndex].flashingCoopColor = intRes;
                }
                
                curParsingPosition = ParseInt(ref charArray, curDataLength, curParsingPosition, out intRes, out wasParsed);
                curParsingPosition = SkipAllSeparatorChars(ref charArray, curDataLength, curParsingPosition, ';');
                if (wasParsed) {
                    listToSave[listIndex].coopTeamColor = intRes;
                }
                
                curParsingPosition = ParseBool(ref charArray, curDataLength, curParsingPosition, out boolRes, out wasParsed);
                curParsingPosition = SkipAllSeparatorChars(ref charArray, curDataLength, curParsingPosition, ';');
                if (wasParsed) {
                    listToSave[listIndex].isUnderSlowDebuff = boolRes;
                }
                
                // Seeking the next '#' drops any extra trailing fields in a record. It also moves
                // the walk forward when a record yields nothing, so each pass advances.
                curParsingPosition = FindNextChar(ref charArray, curDataLength, curParsingPosition, '#');
                curParsingPosition = SkipAllSeparatorChars(ref charArray, curDataLength, curParsingPosition, '#');
            }
        }

        /// <summary>
        /// Walks plankton records the same way ParseBlobsInfo walks blob records, each holding
        /// initPosX, initPosY, mass, colorId, then the x and y of newPos. Slots are not reset,
        /// because every field is written on each record, with absent values as 0. A record must
        /// hold exactly these fields: after a record that read something, the walk only skips '#'
        /// chars and does not search for the next one.
        /// </summary>
        public static void ParsePlanktonInfo(ref char[] charArray, int curDataLength, ref char[] tagChars, List<PsUpdateGameZoneInfo.PlanktonInfo> listToSave, ref int parsedInfoCount) {
            int startIndex, endIndex;
            FindInfoIndexesForTag(ref charArray, curDataLength, ref tagChars, out startIndex, out endIndex);
            
            int curParsingPosition = startIndex;
            while (curParsingPosition < endIndex) {
                int entryStart = curParsingPosition;
                ++parsedInfoCount;
                int listIndex = parsedInfoCount - 1;
                if (listToSave.Count == listIndex) {
                    listToSave.Add(new PsUpdateGameZoneInfo.PlanktonInfo());
                }
                
                int intRes;
                float floatRes;
                bool wasParsed;
                
                //parsing init values
                curParsingPosition = ParseInt(ref charArray, curDataLength, curParsingPosition, out intRes, out wasParsed);
                curParsingPosition = SkipAllSeparatorChars(ref charArray, curDataLength, curParsingPosition, ';');
                listToSave[listIndex].initPosX = intRes;
                
                curParsingPosition = ParseInt(ref charArray, curDataLength, curParsingPosition, out intRes, out wasParsed);
                curParsingPosition = SkipAllSeparatorChars(ref charArray, curDataLength, curParsingPosition, ';');
                listToSave[listIndex].initPosY = intRes;
                
                curParsingPosition = ParseInt(ref charArray, curDataLength, curParsingPosition, out intRes, out wasParsed);
                curParsingPosition = SkipAllSeparatorChars(ref charArray, curDataLength, curParsingPosition, ';');
                listToSave[listIndex].mass = intRes;
            
                curParsingPosition = ParseInt(ref charArray, curDataLength, curParsingPosition, out intRes, out wasParsed);
                curParsingPosition = SkipAllSeparatorChars(ref charArray, curDataLength, curParsingPosition, ';');
                listToSave[listIndex].colorId = intRes;
            
                curParsingPosition = ParseFloat(ref charArray, curDataLength, curParsingPosition, out floatRes, out wasParsed);
                curParsingPosition = SkipAllSeparatorChars(ref charArray, curDataLength, curParsingPosition, ';');
                Vector2 pos;
                pos.x = floatRes;
                
                curParsingPosition = ParseFloat(ref charArray, curDataLength, curParsingPosition, out floatRes, out wasParsed);
                curParsingPosition = SkipAllSeparatorChars(ref charArray, curDataLength, curParsingPosition, ';');
                pos.y = floatRes;
                
                listToSave[listIndex].newPos = pos;
                // A record that consumed nothing, for example one starting with an unexpected
                // char, is skipped up to the next '#', which keeps the loop advancing.
                if (curParsingPosition == entryStart) {
                    curParsingPosition = FindNextChar(ref charArray, curDataLength, curParsingPosition, '#');
                }
                
                curParsingPosition = SkipAllSeparatorChars(ref charArray, curDataLength, curParsingPosition, '#');
            }
        }
        
        /// <summary>
        /// Reads '#'-separated records of id followed by center x and y into listToSave from slot
        /// parsedInfoCount. Counting, slot reuse and the no-progress skip work as in
        /// ParsePlanktonInfo. The center is passed to SetCenterPos as one pair.
        /// </summary>
        public static void ParseCoopTeamPlayerInfos (ref char[] charArray, int curDataLength, ref char[] tagChars, 
        List<PsUpdateGameZoneInfo.CommonPlayerInfo> listToSave, ref int parsedInfoCount) {
            int startIndex, endIndex;
            FindInfoIndexesForTag(ref charArray, curDataLength, ref tagChars, out startIndex, out endIndex);
            
            int curParsingPosition = startIndex;
            while (curParsingPosition < endIndex) {
                int entryStart = curParsingPosition;
                ++parsedInfoCount;
                int listIndex = parsedInfoCount - 1;
                if (listToSave.Count == listIndex) {
                    listToSave.Add(new PsUpdateGameZoneInfo.CommonPlayerInfo());
                }
                
                int intRes;
                float floatRes;
                bool wasParsed;
                
                //parsing init values
                curParsingPosition = ParseInt(ref charArray, curDataLength, curParsingPosition, out intRes, out wasParsed);
                curParsingPosition = SkipAllSeparatorChars(ref charArray, curDataLength, curParsingPosition, ';');
                // An absent id reads as 0. The slot is not reset, but all three values are written
                // on every record.
                listToSave[listIndex].id = intRes;
                
                curParsingPosition = ParseFloat(ref charArray, curDataLength, curParsingPosition, out floatRes, out wasParsed);
                curParsingPosition = SkipAllSeparatorChars(ref charArray, curDataLength, curParsingPosition, ';');
                float centerPosX = floatRes;
                
                curParsingPosition = ParseFloat(ref charArray, curDataLength, curParsingPosition, out floatRes, out wasParsed);
                curParsingPosition = SkipAllSeparatorChars(ref charArray, curDataLength, curParsingPosition, ';');
                float centerPosY = floatRes;

                listToSave[listIndex].SetCenterPos(centerPosX, centerPosY);
                if (curParsingPosition == entryStart) {
                    curParsingPosition = FindNextChar(ref charArray, curDataLength, curParsingPosition, '#');
                }
                
                curParsingPosition = SkipAllSeparatorChars(ref charArray, curDataLength, curParsingPosition, '#');
            }
        }

        /// <summary>
        /// Writes the section's records into the single info object, so each record overwrites the
        /// one before and the last pass wins. MarkUpdated is called on every pass, and no counter
        /// is involved.
        /// </summary>
        public static void ParseTopPlayerInfo(ref char[] charArray, int curDataLength, ref char[] tagChars, PsUpdateGameZoneInfo.CommonPlayerInfo info) {
            int startIndex, endIndex;
            FindInfoIndexesForTag(ref charArray, curDataLength, ref tagChars, out startIndex, out endIndex);
            
            int curParsingPosition = startIndex;
            while (curParsingPosition < endIndex) {
                int entryStart = curParsingPosition;
                int intRes;
                float floatRes;
                bool wasParsed;
                
                curParsingPosition = ParseInt(ref charArray, curDataLength, curParsingPosition, out intRes, out wasParsed);
                curParsingPosition = SkipAllSeparatorChars(ref charArray, curDataLength, curParsingPosition, ';');
                info.id = intRes;
                
                curParsingPosition = ParseFloat(ref charArray, curDataLength, curParsingPosition, out floatRes, out wasParsed);
                curParsingPosition = SkipAllSeparatorChars(ref charArray, curDataLength, curParsingPosition, ';');
                float centerPosX = floatRes;
                
                curParsingPosition = ParseFloat(ref charArray, curDataLength, curParsingPosition, out floatRes, out wasParsed);
                curParsingPosition = SkipAllSeparatorChars(ref charArray, curDataLength, curParsingPosition, ';');
                float centerPosY = floatRes;

                info.SetCenterPos(centerPosX, centerPosY);
                info.MarkUpdated();
                // As in the other walkers, a pass that consumed nothing jumps to the next '#' and
                // past it, which keeps the loop moving.
                if (curParsingPosition == entryStart) {
                    curParsingPosition = FindNextChar(ref charArray, curDataLength, curParsingPosition, '#');
                    curParsingPosition = SkipAllSeparatorChars(ref charArray, curDataLength, curParsingPosition, '#');
                }
            }
        }
        

        /// <summary>
        /// Finds the first occurrence of tagChars and returns true. infoStartIndex is set just
        /// after the first quote at or after the tag, and infoEndIndex on the next quote, or on
        /// curDataLength when there is none, so the span excludes both quotes. For example, with
        /// tag "&lt;iScore " in &lt;iScore "42"&gt;, the span covers just 42. When the tag is
        /// absent, both indexes are -1, so the callers' loops run zero times and ParseInt reads
        /// nothing.
        /// </summary>
        public static bool FindInfoIndexesForTag(ref char[] charArray, int curDataLength, ref char[] tagChars, out int infoStartIndex, out int infoEndIndex, bool isNeedLogTagBytes = false) {
            bool hasTag = false;
            infoStartIndex = -1;
            infoEndIndex = -1;
            // Tag starts are tried only below curDataLength - tagChars.Length, which keeps the
            // inner comparison inside the data. A tag ending exactly at the data end is not tried,
            // since no value could follow it anyway.
            for (int curCharIndex = 0; curCharIndex < curDataLength - tagChars.Length; ++curCharIndex) {
                char curChar = charArray[curCharIndex];
                if (curChar == tagChars[0]) {
                    // hasTag is cleared on the first mismatching char, so after the loop it is
                    // true only if a full match stopped the search.
                    hasTag = true;
                    for (int tagCharIndex = 0; tagCharIndex < tagChars.Length; ++tagCharIndex) {
                        if (charArray[curCharIndex + tagCharIndex] != tagChars[tagCharIndex]) {
                            hasTag = false;
                            break;
                        }
                    }
                    if (hasTag) {
                        infoStartIndex = curCharIndex;
                        // The value starts after the first quote that follows the tag start, so
                        // any text between the tag and that quote is skipped.
                        while (infoStartIndex < curDataLength && charArray[infoStartIndex] != '\"') {
                            ++infoStartIndex;
                        }
                        // This steps past the opening quote. If there is no quote, start and end
                        // both land on curDataLength + 1, which gives an empty span while still
                        // returning true.
                        ++infoStartIndex;
                        infoEndIndex = infoStartIndex;
                        while (infoEndIndex < curDataLength && charArray[infoEndIndex] != '\"') {
                            ++infoEndIndex;

                        }
                        break;
                    }
                }
            }
            return hasTag;
        }
    }
}
