namespace SumoModelTranslator20
{
    /// <summary>
    /// Trace levels for ExcelParser.Log. A message is written when its level is at or below the
    /// trace level, so Fatal (0) is written at every trace level.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public static class LogLevel
    {
        public const int Fatal = 0;
    }
}
