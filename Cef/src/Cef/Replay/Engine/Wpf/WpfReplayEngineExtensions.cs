/*
 * Adapts recorded replay model commands for a WPF front end, and turns virtual-key codes into the
 * characters they type. KeyCodeExtensions maps an integer key code to a character on a layout
 * where the unshifted top row gives symbols and accented letters. IsChar uses that mapping to
 * decide whether a key produces text. Each Wpf*Command class has a copy constructor that takes the
 * matching fields of a base model command, and adds drawing state such as Rect values, optional
 * X/Y/Width/Height and extracted strings. Their equality compares only those copied fields, so a
 * wrapper can equal the plain command it was built from.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Cef.Replay.Model;
using CefImaging;
using Keys = System.Windows.Forms.Keys;

namespace Cef.Replay.Engine.Wpf
{
    public static class KeyCodeExtensions
    {
        /// <summary>
        /// Starts from the raw cast, lowercased unless shift is pressed, so letters come out right:
        /// Keys.A (65) gives 'a', or 'A' with shift. The chain below then overrides digit, numpad,
        /// operator and OEM keys, and any key it does not list keeps the raw cast.
        /// </summary>
        public static char ToChar(this int keyCode, bool shiftPressed = false)
        {
            var found = (char)keyCode;
            if (!shiftPressed) found = char.ToLowerInvariant(found);

            // Top-row digit keys type a symbol or accented letter without shift and the digit only
            // with shift, so D1 gives '&' unshifted and '1' shifted. Oemplus, Oem4 and Oem7 ignore
            // shift entirely.
            if (keyCode == (int)Keys.D0) found = shiftPressed ? '0' : 'à';
            else if (keyCode == (int)Keys.D1) found = shiftPressed ? '1' : '&';
            else if (keyCode == (int)Keys.D2) found = shiftPressed ? '2' : 'é';
            else if (keyCode == (int)Keys.D3) found = shiftPressed ? '3' : '"';
            else if (keyCode == (int)Keys.D4) found = shiftPressed ? '4' : '\'';
            else if (keyCode == (int)Keys.D5) found = shiftPressed ? '5' : '(';
            else if (keyCode == (int)Keys.D6) found = shiftPressed ? '6' : '-';
            else if (keyCode == (int)Keys.D7) found = shiftPressed ? '7' : 'è';
            else if (keyCode == (int)Keys.D8) found = shiftPressed ? '8' : '_';
            else if (keyCode == (int)Keys.D9) found = shiftPressed ? '9' : 'ç';
            else if (keyCode >= (int)Keys.NumPad0 && keyCode <= (int)Keys.NumPad9) found = (char)(keyCode - 48);
            else if (keyCode == (int)Keys.Multiply) found = '*';
            else if (keyCode == (int)Keys.Add) found = '+';
            else if (keyCode == (int)Keys.Subtract) found = '-';
            else if (keyCode == (int)Keys.Decimal) found = '.';
            else if (keyCode == (int)Keys.Divide) found = '/';
            else if (keyCode == (int)Keys.Oem1) found = shiftPressed ? '£' : '$';
            else if (keyCode == (int)Keys.Oemplus) found = '=';
            else if (keyCode == (int)Keys.Oemcomma) found = shiftPressed ? '?' : ',';
            else if (keyCode == (int)Keys.OemPeriod) found = shiftPressed ? '.' : ';';
            else if (keyCode == (int)Keys.Oem2) found = shiftPressed ? '/' : ':';
            else if (keyCode == (int)Keys.Oem3) found = shiftPressed ? '%' : 'ù';
            else if (keyCode == (int)Keys.Oem4) found = ')';
            else if (keyCode == (int)Keys.Oem5) found = shiftPressed ? 'µ' : '*';
            else if (keyCode == (int)Keys.Oem6) found = shiftPressed ? '¨' : '^';
            else if (keyCode == (int)Keys.Oem7) found = '²';
            else if (keyCode == (int)Keys.Oem8) found = shiftPressed ? '§' : '!';
            else if (keyCode == (int)Keys.Oem102) found = shiftPressed ? '>' : '<';
            // Navigation, editing and function keys type nothing: their raw casts would read as
            // punctuation ('!' for PageUp, '$' for Home) or letters ('p' for F1).
            else if (keyCode >= (int)Keys.PageUp && keyCode <= (int)Keys.Help || keyCode >= (int)Keys.F1 && keyCode <= (int)Keys.F24) found = '\0';

            // Navigation and function keys come back as '\0'.
            return found;
        }

        /// <summary>
        /// Judges the key without shift, so digit keys are tested by their unshifted symbol. D1
        /// maps to '&amp;', which is punctuation, so it counts; Tab maps to '\t', which is
        /// whitespace, so it counts. F1 maps to '\0' and Back to '\b', which are neither letters,
        /// whitespace, punctuation nor symbols, so both return false.
        /// </summary>
        public static bool IsChar(this int keyCode)
        {
            var c = keyCode.ToChar();

            // Return is excluded even though its char counts as whitespace, and arrow keys and
            // Delete are excluded as well (ToChar already gives them no character); the symbol
            // test is applied on its own without those exclusions.
            return char.IsLetterOrDigit(c)
                || keyCode != (int)Keys.Return && char.IsWhiteSpace(c)
                || !(keyCode >= (int)Keys.Left && keyCode <= (int)Keys.Down || keyCode == (int)Keys.Delete) && char.IsPunctuation(c) || char.IsSymbol(c);
        }
    }

    /// <summary>
    /// Holds the outcome of an image search: the matches found and a screenshot string.
    /// </summary>
    class WpfImageDetectionMatch
    {
        public WpfImageDetectionMatch()
        {
            // Starts as an empty array rather than null, so callers can iterate it without a null
            // check.
            Matches = new ImageDetectionMatch[0];
        }
        public ImageDetectionMatch[] Matches { get; set; }
        public string Screenshot { get; set; }
    }

    /// <summary>
    /// ImageCommand variant for extracting data, created with UseExtractImageMode on by both
    /// constructors. It carries a green rectangle, pink rectangles and the strings read from the
    /// image.
    /// </summary>
    public sealed class WpfImageExtractCommand : ImageCommand, IEquatable<ImageCommand>
    {
        public WpfImageExtractCommand()
        {
            GreenRectangle = Rect.Empty;
            // The lists have private setters, so callers add to these instances rather than
            // replace them.
            PinkRectangles = new List<Rect>(0);
            ExtractedData = new List<string>(0);
            UseExtractImageMode = true;
        }

        public WpfImageExtractCommand(ImageCommand command)
            : this()
        {
            if (command != null)
            {
                Mode = command.Mode;
                Image = command.Image;
                ConfidenceLevel = command.ConfidenceLevel;
                Value = command.Value;
                ExtractType = command.ExtractType;
                ExtractPosition = command.ExtractPosition;
                ExtractOCRLanguage = command.ExtractOCRLanguage;
                // Type and ClickHowMode are carried over only for relative commands, matched
                // case-insensitively so "Relative..." counts. Otherwise they keep whatever the
                // parameterless constructor leaves.
                if (command.Type.ToLower().Contains("relative"))
                {
                    Type = command.Type;
                    ClickHowMode = command.ClickHowMode;
                }
            }

            UseExtractImageMode = true;
        }
        public Rect GreenRectangle { get; set; }
        public List<Rect> PinkRectangles { get; private set; }
        public List<string> ExtractedData { get; private set; }

        /// <summary>
        /// Accepts any ImageCommand, not only this subclass, so a wrapper and a plain command with
        /// the same compared fields are equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            var c = obj as ImageCommand;
            if (c == null) return false;
            return Equals(c);
        }

        /// <summary>
        /// Value, Type, ClickHowMode and the rectangles take no part, so two commands differing
        /// only there are equal.
        /// </summary>
        public bool Equals(ImageCommand other)
        {
            return other != null
                && other.Mode == Mode
                && other.Image == Image
                && other.ConfidenceLevel == ConfidenceLevel
                && other.ExtractType == ExtractType
                && other.ExtractPosition == ExtractPosition
                && other.ExtractOCRLanguage == ExtractOCRLanguage;
        }

        /// <summary>
        /// XORs the hashes of the same fields Equals compares, so equal commands hash alike. A null
        /// or blank Image uses the hash of typeof(string) instead, which avoids calling GetHashCode
        /// on null.
        /// </summary>
        public override int GetHashCode()
        {
            return Mode.GetHashCode()
                ^ (string.IsNullOrWhiteSpace(Image) ? typeof(string).GetHashCode() : Image.GetHashCode())
                ^ ConfidenceLevel.GetHashCode()
                ^ ExtractType.GetHashCode()
                ^ ExtractPosition.GetHashCode()
                ^ ExtractOCRLanguage.GetHashCode();
        }
    }

    /// <summary>
    /// DragDropCommand variant holding a green rectangle, pink rectangles and an optional position
    /// and size for each of its two images, suffixed 1 and 2.
    /// </summary>
    public sealed class WpfDragDropCommand : DragDropCommand, IEquatable<DragDropCommand>
    {
        public WpfDragDropCommand()
        {
            GreenRectangle1 = Rect.Empty;
            PinkRectangles1 = new List<Rect>(0);
            GreenRectangle2 = Rect.Empty;
            PinkRectangles2 = new List<Rect>(0);
            ExtractedData = new List<string>(0);
        }

        /// <summary>
        /// Copies only the two images and their confidence levels.
        /// </summary>
        public WpfDragDropCommand(DragDropCommand command) : this()
        {
            if (command != null)
            {
                Image1 = command.Image1;
                ConfidenceLevel1 = command.ConfidenceLevel1;
                Image2 = command.Image2;
                ConfidenceLevel2 = command.ConfidenceLevel2;
            }
        }
        public Rect GreenRectangle1 { get; set; }
        public List<Rect> PinkRectangles1 { get; private set; }
        public Rect GreenRectangle2 { get; set; }
        public List<Rect> PinkRectangles2 { get; private set; }
        public List<string> ExtractedData { get; private set; }

        public double? X1 { get; set; }
        public double? Y1 { get; set; }
        public double? Width1 { get; set; }
        public double? Height1 { get; set; }
        public double? X2 { get; set; }
        public double? Y2 { get; set; }
        public double? Width2 { get; set; }
        public double? Height2 { get; set; }

        public override bool Equals(object obj)
        {
            var c = obj as DragDropCommand;
            if (c == null) return false;
            return Equals(c);
        }

        /// <summary>
        /// The rectangles, coordinates and ExtractedData take no part, so commands that differ only
        /// in drawing state compare equal.
        /// </summary>
        public bool Equals(DragDropCommand other)
        {
            return other != null
                && other.Image1 == Image1
                && other.ConfidenceLevel1 == ConfidenceLevel1
                && other.Image2 == Image2
                && other.ConfidenceLevel2 == ConfidenceLevel2;
        }

        /// <summary>
        /// XOR is symmetric, so swapping Image1 and Image2 gives the same hash, while Equals still
        /// tells the two commands apart.
        /// </summary>
        public override int GetHashCode()
        {
            return (string.IsNullOrWhiteSpace(Image1) ? typeof(string).GetHashCode() : Image1.GetHashCode())
                ^ (string.IsNullOrWhiteSpace(Image2) ? typeof(string).GetHashCode() : Image2.GetHashCode())
                ^ ConfidenceLevel1.GetHashCode()
                ^ ConfidenceLevel2.GetHashCode();
        }
    }

    /// <summary>
    /// LimitSearchAreaCommand variant adding an optional position and size plus one green and one
    /// pink rectangle.
    /// </summary>
    public sealed class WpfLimitSearchAreaCommand : LimitSearchAreaCommand, IEquatable<LimitSearchAreaCommand>
    {
        public WpfLimitSearchAreaCommand()
        {
            GreenRectangle = Rect.Empty;
            PinkRectangle = Rect.Empty;
        }

        /// <summary>
        /// Copies the mode, image and confidence level.
        /// </summary>
        public WpfLimitSearchAreaCommand(LimitSearchAreaCommand command) : this()
        {
            if (command != null)
            {
                LimitSearchAreaMode = command.LimitSearchAreaMode;
                Image = command.Image;
                ConfidenceLevel = command.ConfidenceLevel;
            }
        }
        public double? X { get; set; }
        public double? Y { get; set; }
        public double? Width { get; set; }
        public double? Height { get; set; }
        public Rect GreenRectangle { get; set; }
        public Rect PinkRectangle { get; set; }

        /// <summary>
        /// Accepts any LimitSearchAreaCommand, so a wrapper equals the base command it copied.
        /// </summary>
        public override bool Equals(object obj)
        {
            var c = obj as LimitSearchAreaCommand;
            if (c == null) return false;
            return Equals(c);
        }

        public bool Equals(LimitSearchAreaCommand other)
        {
            return other != null
                && other.LimitSearchAreaMode == LimitSearchAreaMode
                && other.Image == Image
                && other.ConfidenceLevel == ConfidenceLevel;
        }

        public override int GetHashCode()
        {
            return LimitSearchAreaMode.GetHashCode()
                ^ (string.IsNullOrWhiteSpace(Image) ? typeof(string).GetHashCode() : Image.GetHashCode())
                ^ ConfidenceLevel.GetHashCode();
        }
    }

    /// <summary>
    /// MouseMoveCommand variant adding an optional position and size plus one green and one pink
    /// rectangle.
    /// </summary>
    public sealed class WpfMouseMoveCommand : MouseMoveCommand, IEquatable<MouseMoveCommand>
    {
        public WpfMouseMoveCommand()
        {
            GreenRectangle = Rect.Empty;
            PinkRectangle = Rect.Empty;
        }

        public WpfMouseMoveCommand(MouseMoveCommand command) : this()
        {
            if (command != null)
            {
                MoveMode = command.MoveMode;
                Image = command.Image;
                ConfidenceLevel = command.ConfidenceLevel;
                // Type is carried over only for relative moves, matched case-insensitively.
                if (command.Type.ToLower().Contains("relative"))
                {
                    Type = command.Type;
                }
            }
        }
        public double? X { get; set; }
        public double? Y { get; set; }
        public double? Width { get; set; }
        public double? Height { get; set; }
        public Rect GreenRectangle { get; set; }
        public Rect PinkRectangle { get; set; }


        public override bool Equals(object obj)
        {
            var c = obj as MouseMoveCommand;
            if (c == null) return false;
            return Equals(c);
        }

        public bool Equals(MouseMoveCommand other)
        {
            return other != null
                && other.MoveMode == MoveMode
                && other.Image == Image
                && other.ConfidenceLevel == ConfidenceLevel;
        }

        /// <summary>
        /// Hashes only MoveMode and Image; ConfidenceLevel is left out, which still keeps equal
        /// commands on the same hash.
        /// </summary>
        public override int GetHashCode()
        {
            return MoveMode.GetHashCode()
                ^ (string.IsNullOrWhiteSpace(Image) ? typeof(string).GetHashCode() : Image.GetHashCode());
        }
    }

    /// <summary>
    /// Plain ImageCommand variant adding an optional position and size. Its copy constructor takes
    /// the click and find modes and the screenshot.
    /// </summary>
    public sealed class WpfImageCommand : ImageCommand, IEquatable<ImageCommand>
    {
        public WpfImageCommand()
        {
        }

        public WpfImageCommand(ImageCommand command)
            : this()
        {
            if (command != null)
            {
                Mode = command.Mode;
                Image = command.Image;
                ConfidenceLevel = command.ConfidenceLevel;
                Value = command.Value;
                ClickHowMode = command.ClickHowMode;
                FindImageMode = command.FindImageMode;
                Screenshot = command.Screenshot;
            }
        }

        public double? X { get; set; }
        public double? Y { get; set; }
        public double? Width { get; set; }
        public double? Height { get; set; }

        public override bool Equals(object obj)
        {
            var c = obj as ImageCommand;
            if (c == null) return false;
            return Equals(c);
        }

        /// <summary>
        /// Also compares Value, FindImageMode and ClickHowMode, unlike the extract variant, but
        /// Screenshot and the coordinates take no part.
        /// </summary>
        public bool Equals(ImageCommand other)
        {
            return other != null
                && other.Mode == Mode
                && other.Image == Image
                && other.ConfidenceLevel == ConfidenceLevel
                && other.Value == Value
                && other.FindImageMode == FindImageMode
                && other.ClickHowMode == ClickHowMode;
        }
    }
}
