/*
 * Pairs an output format value with its name and description, the entry type of an engine's
 * OutputFormats list.
 */
using Welsavex.OCR.Definitions.Enums;

namespace Welsavex.OCR.Definitions.Structs
{
  public struct FormatStruct
  {
    public OutputFormatEnum Puma_Number;
    public string Name;
    public string Descr;

    public FormatStruct(OutputFormatEnum puma_number, string name, string descr)
    {
      Puma_Number = puma_number;
      Name = name;
      Descr = descr;
    }

  }
}
