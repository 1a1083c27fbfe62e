/*
 * Exception raised for a save-format mismatch, exposing the version found in the data and the
 * version required. It passes no message to the base Exception.
 */
using System;

namespace Game
{
    public class IncorrectSaveFormatException : Exception
    {
        public int saveFormatVersionFound { get { return _saveFormatVersionFound; } }
        public int saveFormatVersionRequired { get { return _saveFormatVersionRequired; } }

        public IncorrectSaveFormatException(int saveFormatVersionFound, int saveFormatVersionRequired) : base()
        {
            _saveFormatVersionFound = saveFormatVersionFound;
            _saveFormatVersionRequired = saveFormatVersionRequired;
        }

        private int _saveFormatVersionFound;
        private int _saveFormatVersionRequired;
    }
}
