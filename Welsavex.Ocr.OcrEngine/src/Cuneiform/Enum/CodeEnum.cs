namespace Cuneiform.Enum 
{
  
  /// <summary>
  /// Values are powers of two, so codepages can be combined as flags.
  /// </summary>
  internal enum CodeEnum
  {
  	/// <summary>Current codepage.</summary>
  	PUMA_CODE_UNKNOWN = 0,
  	/// <summary>ASCII codepage.</summary>
  	PUMA_CODE_ASCII = 1,
  	/// <summary>ANSI codepage.</summary>
  	PUMA_CODE_ANSI = 2,
  	/// <summary>KOI8 codepage.</summary>
  	PUMA_CODE_KOI8 = 4,
  	/// <summary>ISO codepage.</summary>
  	PUMA_CODE_ISO = 8,
  	/// <summary>UTF8 codepage.</summary>
  	PUMA_CODE_UTF8 = 16
  }
  
}
