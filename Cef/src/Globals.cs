/*
 * Holds process-wide mutable state for macro playback and expands ${!NAME} placeholders in macro
 * text from that state. ReadCsvLine fills the COL fields from one CSV row chosen by gLOOP.
 * ParseVars then substitutes into a string the COL and BOX fields, gJSRESULT, the loop counter,
 * the download folder, the macro name, the uploaded-file value and the clipboard. ResetGlobalVars
 * puts the substitutable values back to the *NOT SET* marker, so a placeholder read before
 * anything assigns it expands to that marker. Every member is static, so all callers share one
 * copy.
 */
using System.Linq;
using System.Windows;
using System;
using Microsoft.VisualBasic.FileIO;
using System.Collections.Generic;

public static class Globals {

    public static bool IsLooping = false;
    public static float gZOOM = 1;
    public static bool gComBridgeConnected = false;
    /// <summary>
    /// Community and Pro_Full_Trial are aliases with the same underlying values as Free and
    /// ProTrial, so a value set as Community compares equal to Edition.Free and gets the Free
    /// column limit in ReadCsvLine.
    /// </summary>
    public enum Edition
    {
        Free,
        ProTrial,
        Pro,
        Player, Cloud, ProCloud, Community = Free, Pro_Full_Trial = ProTrial
    }

    public static Edition gEdition = Edition.Free;
    public static string gCurrentMacro = "";
    public static bool isStartedFromAPI = false;
    public static bool hasNavigate = true;
    public static bool IsStartedbyAPIbutNotEditor = false;

    public static string FolderDownload { get; set; }
    public static string CurrentFolderDownload { get; set; }
    public static string CurrentImage { get; set; }

    public static Rect SearchArea { get; set; }

    public static int gLOOP = 1;

    public static int giCommandCounter = 0;
    /// <summary>
    /// An unassigned placeholder expands to this literal marker text rather than to an empty
    /// string.
    /// </summary>
    public static string gJSRESULT = "*NOT SET*";

    public static string gBOX1 = "*NOT SET*";
    public static string gBOX2 = "*NOT SET*";
    public static string gBOX3 = "*NOT SET*";
    public static string gBOX4 = "*NOT SET*";
    public static string gBOX5 = "*NOT SET*";
    public static string gBOX6 = "*NOT SET*";
    public static string gBOX7 = "*NOT SET*";
    public static string gBOX8 = "*NOT SET*";
    public static string gBOX9 = "*NOT SET*";

    public static string gCOL1 = "*NOT SET*"; //${!COL1}
    public static string gCOL2 = "*NOT SET*"; //${!COL2}
    public static string gCOL3 = "*NOT SET*"; //${!COL3}

    public static string gCOL4 = "*NOT SET*"; //${!COL4}
    public static string gCOL5 = "*NOT SET*"; //${!COL5}
    public static string gCOL6 = "*NOT SET*"; //${!COL6}
    public static string gCOL7 = "*NOT SET*"; //${!COL7}
    public static string gCOL8 = "*NOT SET*"; //${!COL8}
    public static string gCOL9 = "*NOT SET*"; //${!COL9}
    public static string gCOL10 = "*NOT SET*"; //${!COL10}
    public static string gCOL11 = "*NOT SET*"; //${!COL11}
    public static string gCOL12 = "*NOT SET*"; //${!COL12}
    public static string gCOL13 = "*NOT SET*"; //${!COL13}
    public static string gCOL14 = "*NOT SET*"; //${!COL14}
    public static string gCOL15 = "*NOT SET*"; //${!COL15}
    public static string gCOL16 = "*NOT SET*"; //${!COL16}
    public static string gCOL17 = "*NOT SET*"; //${!COL17}
    public static string gCOL18 = "*NOT SET*"; //${!COL18}
    public static string gCOL19 = "*NOT SET*"; //${!COL19}
    public static string gCOL20 = "*NOT SET*"; //${!COL20}

    public static string FileUploaded = "*NOT SET*";

    public static int DaysSinceInstall = 0;

    public static bool IsMouseDownPressed = false;
    public static Point MouseLastPoint = new Point(0, 0);
    public static List<string> ExtractDataList = new List<string>(); 

    /// <summary>
    /// Replacements run in the order written, so a value inserted by an earlier step can be
    /// expanded by a later one: if gBOX1 is "${!COL1}" and gCOL1 is "x", then "${!BOX1}" becomes
    /// "x". The clipboard step runs last, so placeholders inside pasted text stay literal. Each
    /// token ends with "}", so "${!COL1}" does not match inside "${!COL10}".
    /// </summary>
    public static string ParseVars(string text) {
        // Text with no ${ marker is returned unchanged; text must not be null, since Contains is
        // called on it.
        if (!text.Contains("${"))
            return text;

        text = text.Replace("${!JSRESULT}", gJSRESULT);

        text = text.Replace("${!BOX1}", gBOX1);
        text = text.Replace("${!BOX2}", gBOX2);
        text = text.Replace("${!BOX3}", gBOX3);
        text = text.Replace("${!BOX4}", gBOX4);
        text = text.Replace("${!BOX5}", gBOX5);
        text = text.Replace("${!BOX6}", gBOX6);
        text = text.Replace("${!BOX7}", gBOX7);
        text = text.Replace("${!BOX8}", gBOX8);
        text = text.Replace("${!BOX9}", gBOX9);

        text = text.Replace("${!COL1}", gCOL1);
        text = text.Replace("${!COL2}", gCOL2);
        text = text.Replace("${!COL3}", gCOL3);

        text = text.Replace("${!COL4}", gCOL4);
        text = text.Replace("${!COL5}", gCOL5);
        text = text.Replace("${!COL6}", gCOL6);
        text = text.Replace("${!COL7}", gCOL7);
        text = text.Replace("${!COL8}", gCOL8);
        text = text.Replace("${!COL9}", gCOL9);
        text = text.Replace("${!COL10}", gCOL10);
        text = text.Replace("${!COL11}", gCOL11);
        text = text.Replace("${!COL12}", gCOL12);
        text = text.Replace("${!COL13}", gCOL13);
        text = text.Replace("${!COL14}", gCOL14);
        text = text.Replace("${!COL15}", gCOL15);
        text = text.Replace("${!COL16}", gCOL16);
        text = text.Replace("${!COL17}", gCOL17);
        text = text.Replace("${!COL18}", gCOL18);
        text = text.Replace("${!COL19}", gCOL19);
        text = text.Replace("${!COL20}", gCOL20);

        text = text.Replace("${!LOOP}", gLOOP.ToString());

        // A backslash is appended, so "${!FOLDER.DOWNLOAD}a.png" yields a path inside the folder.
        // FolderDownload must be assigned before any text containing ${ arrives, because this
        // argument is evaluated even when the token is absent.
        text = text.Replace("${!FOLDER.DOWNLOAD}", FolderDownload.ToString() + @"\");
        text = text.Replace("${!MACRO.NAME}", gCurrentMacro.ToString());

        text = text.Replace("${!FILE.UPLOADED}", FileUploaded.ToString());

        //paste:
        if (text.Contains("${!PASTE}")) {
            var clipcontent = "---clipboard empty---";

            // The clipboard is read only when the token is present, and WPF clipboard access needs
            // an STA thread. With no plain text on the clipboard, the token becomes the fixed
            // message above.
            if (Clipboard.ContainsText(TextDataFormat.Text))
                clipcontent = Clipboard.GetText(TextDataFormat.Text);

            text = text.Replace("${!PASTE}", clipcontent);
        }

        return text;
    }

    /// <summary>
    /// Resets only the substitutable values and the API-start flag; gLOOP, gCurrentMacro,
    /// FolderDownload and gEdition keep their values. Always returns true.
    /// </summary>
    public static bool ResetGlobalVars() {

        //csv and other vars
        var sVal = "*NOT SET*";
        gJSRESULT = sVal;

        gBOX1 = sVal;
        gBOX2 = sVal;
        gBOX3 = sVal;
        gBOX4 = sVal;
        gBOX5 = sVal;
        gBOX6 = sVal;
        gBOX7 = sVal;
        gBOX8 = sVal;
        gBOX9 = sVal;

        gCOL1 = sVal; //${!COL1}
        gCOL2 = sVal; //${!COL2}
        gCOL3 = sVal; //${!COL3}

        gCOL4 = sVal; //${!COL4}
        gCOL5 = sVal; //${!COL5}
        gCOL6 = sVal; //${!COL6}
        gCOL7 = sVal; //${!COL7}
        gCOL8 = sVal; //${!COL8}
        gCOL9 = sVal; //${!COL9}
        gCOL10 = sVal; //${!COL10}
        gCOL11 = sVal; //${!COL11}
        gCOL12 = sVal; //${!COL12}
        gCOL13 = sVal; //${!COL13}
        gCOL14 = sVal; //${!COL14}
        gCOL15 = sVal; //${!COL15}
        gCOL16 = sVal; //${!COL16}
        gCOL17 = sVal; //${!COL17}
        gCOL18 = sVal; //${!COL18}
        gCOL19 = sVal; //${!COL19}
        gCOL20 = sVal; //${!COL20}

        FileUploaded = sVal;

        //reset api things
        isStartedFromAPI = false;

        return true;
    }


    /// <summary>
    /// Expands placeholders in path, then reads the CSV row by row, copying each row's first twenty
    /// fields into gCOL1..gCOL20, and stops at the row selected by gLOOP so that row's values
    /// remain. A row with fewer fields overwrites only the columns it has; the rest keep the
    /// previous row's values or the *NOT SET* marker. Returns true even when reading fails.
    /// </summary>
    public static bool ReadCsvLine(string path) {
        path = ParseVars(path);
        //CPL/csv file read
        try {
            using (TextFieldParser parser = new TextFieldParser(path)) {
                parser.TextFieldType = FieldType.Delimited;
                // Comma is the only delimiter, and fields past the twentieth are read but ignored.
                parser.SetDelimiters(",");
                while (!parser.EndOfData) {
                    //Processing row
                    string[] fields = parser.ReadFields();
                    int iFieldCount = fields.Count();

                    if (iFieldCount > 0)
                        gCOL1 = fields[0];
                    if (iFieldCount > 1)
                        gCOL2 = fields[1];
                    if (iFieldCount > 2)
                        gCOL3 = fields[2];

                    if (iFieldCount > 3)
                        gCOL4 = fields[3];
                    if (iFieldCount > 4)
                        gCOL5 = fields[4];
                    if (iFieldCount > 5)
                        gCOL6 = fields[5];
                    if (iFieldCount > 6)
                        gCOL7 = fields[6];
                    if (iFieldCount > 7)
                        gCOL8 = fields[7];
                    if (iFieldCount > 8)
                        gCOL9 = fields[8];
                    if (iFieldCount > 9)
                        gCOL10 = fields[9];
                    if (iFieldCount > 10)
                        gCOL11 = fields[10];
                    if (iFieldCount > 11)
                        gCOL12 = fields[11];
                    if (iFieldCount > 12)
                        gCOL13 = fields[12];
                    if (iFieldCount > 13)
                        gCOL14 = fields[13];
                    if (iFieldCount > 14)
                        gCOL15 = fields[14];
                    if (iFieldCount > 15)
                        gCOL16 = fields[15];
                    if (iFieldCount > 16)
                        gCOL17 = fields[16];
                    if (iFieldCount > 17)
                        gCOL18 = fields[17];
                    if (iFieldCount > 18)
                        gCOL19 = fields[18];
                    if (iFieldCount > 19)
                        gCOL20 = fields[19];

                    //Overrules for Free Edition with 3 columns limit:
                    if (gEdition == Edition.Free || gEdition == Edition.ProTrial) {

                        // This runs for each row after the copy, so on Free (and therefore
                        // Community) and ProTrial, columns 4 to 20 always read as this message
                        // whatever the file holds. Columns 1 to 3 keep the real values.
                        var sInvalid = "Free Edition 3-Column CSV limit reached. Upgrade to PRO Edition for unlimited CSV columns.";
                        gCOL4 = sInvalid;
                        gCOL5 = sInvalid;
                        gCOL6 = sInvalid;
                        gCOL7 = sInvalid;
                        gCOL8 = sInvalid;
                        gCOL9 = sInvalid;
                        gCOL10 = sInvalid;
                        gCOL11 = sInvalid;
                        gCOL12 = sInvalid;
                        gCOL13 = sInvalid;
                        gCOL14 = sInvalid;
                        gCOL15 = sInvalid;
                        gCOL16 = sInvalid;
                        gCOL17 = sInvalid;
                        gCOL18 = sInvalid;
                        gCOL19 = sInvalid;
                        gCOL20 = sInvalid;
                    }

                    

                    // LineNumber is the parser's current line and is -1 once the stream is
                    // exhausted. If it never matches, the loop ends at end of data and the columns
                    // hold the last row read.
                    if (parser.LineNumber - 1 == gLOOP)//CSV first row -1 = header so start at row #2 which is 1
                    {
                        break;
                    }
                }
            }
        } catch (Exception ex) {
            // Any failure, such as a missing file or a malformed row, is shown in a message box
            // and not rethrown; columns assigned before the failure stay assigned.
            MessageBox.Show("ERROR #251: Error reading CSV File: " + Environment.NewLine + ex.Message);
        }
        return true;
    }

    /// <summary>
    /// Returns a constant and touches no shared state.
    /// </summary>
    public static string HelloWorld() {
        return "Hello World";
    }
}
