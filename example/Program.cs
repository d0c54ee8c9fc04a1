/*
 * Drives one DMAPort end to end from the command line. It initializes the port from the SDF file,
 * a one-item platform list and the connection type, then turns the board name into an index. It
 * writes and reads back one 16-, 32- and 64-bit value at fixed offsets, and prints every message
 * GetMessages returns. The using block disposes the port on every exit path.
 */
using System;
using System.Collections.Generic;

namespace torneTec.DMAPort.Example
{
    /// <summary>
    /// The host's part: Example.exe SDF_FILE PLATFORM_IDENTIFIER CONNECTION_TYPE(0 bus, 1 network) BOARD
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            // Any other argument count prints the usage and exits with 2, not the 0 of a finished
            // run.
            if (args.Length != 4)
            {
                Console.Error.WriteLine("usage: Example.exe SDF_FILE PLATFORM_IDENTIFIER CONNECTION_TYPE BOARD");
                return 2;
            }

            using (var port = new DMAPort())
            {
                // uint.Parse throws on a connection type that is not a number, such as "net",
                // before any board is looked up.
                port.Initialize(args[0], new List<string> { args[1] }, uint.Parse(args[2]));

                uint board = port.GetBoardIndex(args[3]);
                Console.WriteLine("Board {0}: index {1}", args[3], board);

                port.Write16(board, 0x10, 1, 0x1234);
                port.Read16(board, 0x10, 1, 0);
                port.Write32(board, 0x20, 1, 0x12345678);
                port.Read32(board, 0x20, 1, 0);
                port.Write64(board, 0x40, 1, 0x9ABCDEF0);
                port.Read64(board, 0x40, 1, 0);

                foreach (string message in port.GetMessages())
                {
                    Console.WriteLine("Read back: {0}", message);
                }
            }
            return 0;
        }
    }
}
