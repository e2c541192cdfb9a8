/*
 * Runs DBMLIC.Connection and then DBMLIC.verify_lic on a single-threaded apartment main thread.
 */
using System;

namespace ImageConverter
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            DBMLIC.Connection();
            DBMLIC.verify_lic();
        }
    }
}
