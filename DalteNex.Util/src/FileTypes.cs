/*
 * Maps file paths to file-type descriptors by extension, and tests raw bytes for whether they look
 * like text. A static constructor builds one shared collection from built-in Office and image
 * types, then appends types read from FileTypes.xml in the installation directory. DetermineType
 * matches the lowercase extension against every registered type. An unseen extension registers a
 * new placeholder type in that shared collection, so later lookups find it. FileTypeFromXml reads
 * names, extensions and comment syntax from XML into the protected arrays that the base class uses
 * to classify source lines.
 */
namespace DalteNex.Util {
  using System;
  using System.IO;
  using System.Xml;

  public class FileTypes {
    /// <summary>
    /// The shared registry of types. DetermineType searches it and also adds to it, so its contents
    /// grow as new extensions are seen.
    /// </summary>
    static FileTypeCollection _types = null;
    /// <summary>
    /// Returned whenever a lookup finds no match or more than one match. It has no extensions, so
    /// it never matches on its own.
    /// </summary>
    static IFileType _genericType = new FileTypeGeneric();

    static FileTypes() {
      _types = new FileTypeCollection(new IFileType[] {
                                                        new FileTypeMsWord(),
                                                        new FileTypeMsExcel(),
                                                        new FileTypeImageJpeg(),
                                                        new FileTypeImageGif(),
                                                        new FileTypeImagePng(),
                                                        new FileTypeImageIco(),
                                                        new FileTypeImageBmp(),
                                                        new FileTypeImageWmf(),
                                                        new FileTypeImageEmf(),
                                                        new FileTypeImageExif(),
                                                        new FileTypeImageTiff(),
                                                      });

      // XML types are appended after the built-ins. Lookup collects every match rather than the
      // first, so an XML entry that repeats a built-in extension makes that extension ambiguous.
      XmlTextReader xmlReader = new XmlTextReader(FileSystem.Combine(Product.Current.InstallationDirectory, "FileTypes.xml"));
      // With no resolver, the reader does not fetch external resources referenced by the file.
      xmlReader.XmlResolver = null;
      _types.AddRange(FileTypeFromXml.FileTypesFromXml(xmlReader));
    }

    /// <summary>
    /// Null input or input shorter than two bytes is never textual. Otherwise the data passes if
    /// any of the Transform checks for well-formed Unicode, big-endian Unicode or UTF-8 accepts it,
    /// or if enough bytes are plain ASCII.
    /// </summary>
    public static bool LooksTextual(byte[] data) {
      if (data == null || data.Length < 2) {
        return false;
      }

      if (Transform.IsWellFormedUnicode(data, 0, data.Length)) {
        return true;
      }

      if (Transform.IsWellFormedUnicodeBig(data, 0, data.Length)) {
        return true;
      }

      if (Transform.IsWellFormedUtf8(data, 0, data.Length, false)) {
        return true;
      }

      // Counts bytes in 1..126, which excludes zero and bytes of 127 or more.
      int count = 0;

      foreach (byte b in data) {
        if (1 <= b  &&  b <= 126) {
          count++;
        }
      }

      // The threshold uses integer division. For 15 bytes it is 15*9/10 = 13, so 13 qualifying
      // bytes are enough. For 100 bytes it is 90.
      if (count >= data.Length * 9 / 10) {
        return true;
      }


      return false;
    }

    /// <summary>
    /// Matching is case-insensitive because both sides are lowercased. For "C:\a\Report.DOC" the
    /// key is "doc", which matches only the Word type. A null path gives an empty key, finds
    /// nothing and returns the generic type.
    /// </summary>
    public static IFileType DetermineType(string path) {
      string extension = (path == null ? "" : Path.GetExtension(path).ToLower());
      bool extensionByFilename = false;

      if (extension.Length > 0  &&  extension[0] == '.') {
        extension = extension.Substring(1);
      }

      // A name with no extension, such as "Makefile", uses the whole lowercase file name as the
      // key. Only XML entries that list such a name can match it.
      if (extension.Length == 0) {
        extension = (path == null ? "" : Path.GetFileName(path).ToLower());
        extensionByFilename = true;
      }

      FileTypeCollection list = new FileTypeCollection();

      foreach (IFileType type in _types) {
        foreach (string test in type.Extensions) {

          if (test == extension) {
            list.Add(type);
            break;
          }
        }
      }

      // An unmatched real extension such as "foo" creates and registers a type named "*.FOO".
      // Later calls with "foo" then match it and return that same instance. File-name keys are
      // never registered this way.
      if (list.Count == 0  &&  extension.Length > 0  &&  !extensionByFilename) {
        Log.Write(DalteNex.Util.LogLevel.Info, "creating new type based on extension: {0}", extension);
        IFileType type = new FileTypeGenericExtension(extension);
        _types.Add(type);
        return type;
      }
      else if (list.Count == 1) {
        return list[0];
      }

      // If none matched, or several types claim the key, the generic type is returned. In the
      // ambiguous case each candidate is logged.
      if (list.Count == 0) {
        Log.Write(LogLevel.Info, "unknown type", path);
      }
      else {
        foreach (IFileType type in list) {
          Log.Write(LogLevel.Info, "too many types for {0}: {1}", path, type.Name);
        }
      }

      return _genericType;
    }

    public static IFileType DetermineType(FileInfo file) {
      return DetermineType(file.FullName);
    }

    /// <summary>
    /// The fallback descriptor: named "Unknown", with no extensions, and not textual.
    /// </summary>
    public class FileTypeGeneric : IFileType {
      public override string Name {
        get {
          return "Unknown";
        }
      }
      public override string[] Extensions {
        get {
          return new string[0];
        }
      }
      public override bool IsTextual {
        get {
          return false;
        }
      }
    }

    /// <summary>
    /// The placeholder created for an unseen extension. It lists only that extension, lowercased,
    /// and is not textual.
    /// </summary>
    class FileTypeGenericExtension : FileTypeGeneric {
      string _extension;

      public override string Name {
        get {
          return "*." + _extension.ToUpper();
        }
      }

      public override string[] Extensions {
        get {
          return new string[] { _extension };
        }
      }
      public override bool IsTextual {
        get {
          return false;
        }
      }

      public FileTypeGenericExtension(string extension) {
        _extension = extension.ToLower();
      }
    }

    /// <summary>
    /// Base for Office types. None of them are textual and none define comment syntax, so
    /// IsSourceCode is false for them.
    /// </summary>
    abstract class FileTypeOfficeDocument : IFileType {
      public override bool IsTextual {
        get {
          return false;
        }
      }
    }

    /// <summary>
    /// Claims "doc" and "rtf". Any other type listing either one makes those lookups ambiguous.
    /// </summary>
    class FileTypeMsWord : FileTypeOfficeDocument {
      public override string Name {
        get {
          return "Microsoft Word";
        }
      }
      public override string[] Extensions {
        get {
          return new string[] { "doc", "rtf" };
        }
      }
    }

    class FileTypeMsExcel : FileTypeOfficeDocument {
      public override string Name {
        get {
          return "Microsoft Excel";
        }
      }
      public override string[] Extensions {
        get {
          return new string[] { "xls", "csv" };
        }
      }
    }

    abstract class FileTypeImage : IFileType {
      public override bool IsTextual {
        get {
          return false;
        }
      }
    }

    /// <summary>
    /// Standard image types report IsNetImage true. Every built-in image type below derives from
    /// this class.
    /// </summary>
    abstract class FileTypeImageStandard : FileTypeImage {
      public override bool IsNetImage {
        get {
          return true;
        }
      }
    }

    class FileTypeImageJpeg : FileTypeImageStandard {
      public override string Name {
        get {
          return "Image (JPEG)";
        }
      }
      public override string[] Extensions {
        get {
          return new string[] { "jpg", "jpe", "jpeg" };
        }
      }
    }

    class FileTypeImageGif : FileTypeImageStandard {
      public override string Name {
        get {
          return "Image (GIF)";
        }
      }
      public override string[] Extensions {
        get {
          return new string[] { "gif" };
        }
      }
    }

    class FileTypeImagePng : FileTypeImageStandard {
      public override string Name {
        get {
          return "Image (PNG)";
        }
      }
      public override string[] Extensions {
        get {
          return new string[] { "png", "ping" };
        }
      }
    }

    class FileTypeImageIco : FileTypeImageStandard {
      public override string Name {
        get {
          return "Icon";
        }
      }
      public override string[] Extensions {
        get {
          return new string[] { "ico", "cur" };
        }
      }
    }

    class FileTypeImageBmp : FileTypeImageStandard {
      public override string Name {
        get {
          return "Image (BMP)";
        }
      }
      public override string[] Extensions {
        get {
          return new string[] { "bmp" };
        }
      }
    }

    class FileTypeImageEmf : FileTypeImageStandard {
      public override string Name {
        get {
          return "Image (EMF)";
        }
      }
      public override string[] Extensions {
        get {
          return new string[] { "emf" };
        }
      }
    }

    class FileTypeImageExif : FileTypeImageStandard {
      public override string Name {
        get {
          return "Image (Exif)";
        }
      }
      public override string[] Extensions {
        get {
          return new string[] { "exif" };
        }
      }
    }

    class FileTypeImageWmf : FileTypeImageStandard {
      public override string Name {
        get {
          return "Image (WMF)";
        }
      }
      public override string[] Extensions {
        get {
          return new string[] { "wmf" };
        }
      }
    }

    class FileTypeImageTiff : FileTypeImageStandard {
      public override string Name {
        get {
          return "Image (TIFF)";
        }
      }
      public override string[] Extensions {
        get {
          return new string[] { "tif", "tiff" };
        }
      }
    }

    /// <summary>
    /// A type defined by the XML file. It is textual only when its type attribute is exactly
    /// "text", and it is binary by default.
    /// </summary>
    class FileTypeFromXml : IFileType {
      string   _name   = string.Empty;
      string[] _extensions = new string[0];
      string   _type   = "binary";

      public override string Name {
        get {
          return _name;
        }
      }
      public override string[] Extensions {
        get {
          return _extensions;
        }
      }
      public override bool IsTextual {
        get {
          return _type == "text";
        }
      }

      FileTypeFromXml() {
      }

      /// <summary>
      /// Reads the whole stream and always closes the reader, even when reading fails. Each node
      /// named file-type starts a new entry. Later extension, line-comment, block-comment and
      /// non-effective nodes add to the most recent entry, so they must follow a file-type node.
      /// </summary>
      public static FileTypeCollection FileTypesFromXml(XmlReader reader) {
        FileTypeCollection types = new FileTypeCollection();
        FileTypeFromXml    type = null;

        try {
          while (reader.Read()) {
            if (reader.Name == "file-type") {
              type = new FileTypeFromXml();
              types.Add(type);

              string name = reader.GetAttribute("name");

              if (name != null) {
                Log.Write("FileType", "name={0}", name);
                type._name = name;
                // The template must name an entry read earlier. It is applied before the type
                // attribute, so an explicit type overrides the template's. The name and extensions
                // are not taken from the template.
                string template = reader.GetAttribute("template");

                if (template != null) {
                  type.CopyFrom((FileTypeFromXml)types.FindByName(template));
                }

                string typeAttribute = reader.GetAttribute("type");

                if (typeAttribute != null) {
                  type._type = typeAttribute;
                }

                Log.Write("FileType", "type={0}", type._type);
              }
            }
            else if (reader.Name == "extension") {
              string suffix = reader.GetAttribute("suffix");

              if (suffix != null) {
                // One leading dot is dropped, so ".cs" and "cs" are stored the same way and match
                // DetermineType's keys.
                if (suffix.StartsWith(".")) {
                  suffix = suffix.Remove(0, 1);
                }

                Log.Write("FileType", "suffix={0}", suffix);
                type._extensions = AppendStringArray(type._extensions, suffix);
              }
            }
            else if (reader.Name == "line-comment")  {
              type._lineComments = AppendStringArray(type._lineComments, reader.GetAttribute("leader"));
            }
            else if (reader.Name == "block-comment") {
              // The leader is appended, then the trailer, so the array holds opener and closer
              // pairs at even and odd indices. The base class reads the array in steps of two.
              type._groupComments = AppendStringArray(type._groupComments, reader.GetAttribute("leader"));
              type._groupComments = AppendStringArray(type._groupComments, reader.GetAttribute("trailer"));
            }
            else if (reader.Name == "non-effective") {
              // The element's text content is stored as a string to strip when deciding whether a
              // source line is non-effective.
              type._nonEffectiveStrings = AppendStringArray(type._nonEffectiveStrings, reader.ReadString());
            }
          }
        }
        finally {
          reader.Close();
        }

        return types;
      }

      /// <summary>
      /// Copies the type and clones the three comment arrays, so later appends on this entry leave
      /// the template unchanged. A null source, meaning no template was found, leaves the entry as
      /// it is.
      /// </summary>
      void CopyFrom(FileTypeFromXml src) {
        if (src != null) {
          _type                = src._type;
          _lineComments        = (string[])src._lineComments.Clone();
          _groupComments       = (string[])src._groupComments.Clone();
          _nonEffectiveStrings = (string[])src._nonEffectiveStrings.Clone();
        }
      }

      /// <summary>
      /// Returns a new array one element longer with x at the end. A null x returns the original
      /// array unchanged, so missing attributes add nothing.
      /// </summary>
      static string[] AppendStringArray(string[] a, string x) {
        if (x != null) {
          int    n = a.Length;
          string[] b = new string[n + 1];

          a.CopyTo(b, 0);
          b[n] = x;

          return b;
        }

        return a;
      }
    }
  }
}
