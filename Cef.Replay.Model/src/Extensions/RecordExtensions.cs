/*
 * Saves a Record as JSON, or as a zipped ".see" package that bundles the JSON with every image its
 * commands reference, and loads commands back from JSON. ToCompressedFile first calls ToJsonFile,
 * moves the result into a hidden staging folder next to it, copies the images there flat by file
 * name, zips the folder and then deletes it. Writing and reading both use a date-only format, so
 * only the date part of CreationDate survives a round trip.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;

using Newtonsoft.Json;

namespace Cef.Replay.Model.Extensions
{
    public static class RecordExtensions
    {
        /// <summary>
        /// Returns the path of the written ".see" archive, or null for a null record. A null
        /// filePath falls through to record.Filepath inside ToJsonFile.
        /// </summary>
        public static string ToCompressedFile(this Record record, string filePath = null)
        {
            if (record == null) return null;
            else
            {
                // A ".see" target is first turned into its ".json" sibling, and that name becomes
                // the JSON entry inside the archive.
                if (Path.GetExtension(filePath) == ".see") filePath = Path.ChangeExtension(filePath, ".json");
                filePath = record.ToJsonFile(filePath, true);

                var fi = new FileInfo(filePath);
                fi.Attributes |= FileAttributes.Hidden;
                string jsonFile = Path.GetFileName(filePath);
                string outputDir = Path.GetTempPath();
                // ToJsonFile always returns a rooted path, so the staging folder and the archive
                // land in the JSON file's directory.
                if (Path.IsPathRooted(filePath)) outputDir = Path.GetDirectoryName(filePath);
                // For example, "C:\rec\demo.json" gives the staging folder "C:\rec\tmp_demo". Any
                // leftover folder with that name is deleted first.
                string outputFolder = "tmp_" + jsonFile.Replace(".json", string.Empty);
                string outputPath = Path.Combine(outputDir, outputFolder);
                if (Directory.Exists(outputPath)) Directory.Delete(outputPath, true);
                DirectoryInfo di = Directory.CreateDirectory(outputPath);
                di.Attributes |= FileAttributes.Hidden;
                File.Move(filePath, Path.Combine(outputPath, jsonFile));
                // The images of every command that names one are copied. Images that no longer
                // exist are silently skipped.
                foreach (var image in record.Commands.OfType<ImageCommand>().Where(ic => !String.IsNullOrWhiteSpace(ic.Image)))
                {
                    if (File.Exists(image.Image))
                    {
                        File.Copy(image.Image, Path.Combine(outputPath, Path.GetFileName(image.Image)), true);
                    }
                }

                foreach (var image in record.Commands.OfType<MouseMoveCommand>().Where(ic => !String.IsNullOrWhiteSpace(ic.Image)))
                {
                    if (File.Exists(image.Image))
                    {
                        File.Copy(image.Image, Path.Combine(outputPath, Path.GetFileName(image.Image)), true);
                    }
                }

                // Drag-and-drop commands add both of their images, and limit-search-area commands
                // add their one image. All images land in one flat folder, so files with equal
                // names overwrite each other.
                foreach (var image in record.Commands.OfType<DragDropCommand>().SelectMany(dd => new[] { dd.Image1, dd.Image2 })
                    .Concat(record.Commands.OfType<LimitSearchAreaCommand>().Select(ls => ls.Image)).Where(i => !String.IsNullOrWhiteSpace(i)))
                {
                    if (File.Exists(image))
                    {
                        File.Copy(image, Path.Combine(outputPath, Path.GetFileName(image)), true);
                    }
                }

                var recordFile = outputPath + ".see";
                // Drops the "tmp_" prefix, so "C:\rec\tmp_demo.see" becomes "C:\rec\demo.see", and
                // any existing archive of that name is replaced.
                recordFile = Path.Combine(outputDir, Path.GetFileName(recordFile).Substring("tmp_".Length));
                if (File.Exists(recordFile)) File.Delete(recordFile); //overwrite

                ZipFile.CreateFromDirectory(outputPath, recordFile);
                Directory.Delete(outputPath, true); //remove folder

                return recordFile;
            }
        }

        /// <summary>
        /// Writes the record through Json.NET, with each command going through its converter, and
        /// returns the full path written, or null for a null record. A blank filePath falls back to
        /// record.Filepath, a missing extension gets ".json", and a relative path is placed under
        /// the temp folder, so "demo" becomes "&lt;temp&gt;\demo.json".
        /// </summary>
        public static string ToJsonFile(this Record record, string filePath = null, bool indent = false)
        {
            if (record == null) return null;
            else
            {
                if (String.IsNullOrWhiteSpace(filePath)) filePath = record.Filepath;
                if (!Path.HasExtension(filePath)) filePath += ".json";
                if (!Path.IsPathRooted(filePath))
                {
                    filePath = Path.Combine(Path.GetTempPath(), filePath);
                }
                if (File.Exists(filePath)) File.Delete(filePath);
                File.WriteAllText(filePath, JsonConvert.SerializeObject(record, new JsonSerializerSettings { DateFormatString = "yyyy-MM-dd", NullValueHandling = NullValueHandling.Ignore, Formatting = indent ? Formatting.Indented : Formatting.None }));
                return filePath;
            }
        }

        /// <summary>
        /// Reads the file into a temporary Record and appends its commands to record's existing
        /// list instead of replacing it, so loading twice duplicates them. Filepath and
        /// CreationDate are overwritten.
        /// </summary>
        public static void FromJsonFile(this Record record, string filePath)
        {
            if (record == null || String.IsNullOrWhiteSpace(filePath)) return;

            var tempRecord = JsonConvert.DeserializeObject<Record>(File.ReadAllText(filePath), new JsonSerializerSettings { DateFormatString = "yyyy-MM-dd", NullValueHandling = NullValueHandling.Ignore });
            record.Filepath = filePath;
            record.CreationDate = tempRecord.CreationDate;
            record.Commands.AddRange(tempRecord.Commands);
        }
    }
}
