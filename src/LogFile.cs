/*
 * Logging entry point used on socket errors. Null or empty messages return immediately, before the
 * try block.
 */
using System;
using Windows.Storage;

namespace DallaTor
{
    public static class LogFile
    {
        public static async void log(String msg)
        {
            if (string.IsNullOrEmpty(msg))
            {
                return;
            }
            try
            {
            }
            catch (Exception ex)
            {
            }
        }
    }
}
