/*
 * Converts a binary sample file with a text header into semicolon-separated text. The constructor
 * claims a per-user file association and loads a file named on the command line, and a grid click
 * loads one chosen in a dialog. LoadHeader parses the header, derives the packet size and fills
 * the shared MainWindowData. It must run before Export, which relies on the sizes, rate and
 * channel arrays it sets.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using Attocube.Common.Native;
using Attocube.Net.Streaming;
using Microsoft.Win32;

namespace IDS.Blog2Csv
{
    public partial class MainWindow : Window
    {
        [DllImport("shell32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        static extern void SHChangeNotify(uint wEventId, uint uFlags, IntPtr dwItem1, IntPtr dwItem2);

        /// <summary>
        /// Ticked axes, always in Pos0, Pos1, Pos2 order because Axis_Checked rebuilds the list; it
        /// names the CSV columns.
        /// </summary>
        private readonly List<ChannelType> _destinationChannels = new List<ChannelType>();
        private readonly OpenFileDialog _openDialog = new OpenFileDialog
        {
            Filter = "veltrano wave stream (*.aws)|*.aws",
            DefaultExt = ".aws"
        };
        private readonly SaveFileDialog _saveDialog = new SaveFileDialog
        {
            Filter = "CSV documents (.csv)|*.csv",
            DefaultExt = ".csv"
        };
        private string _sourceFile;
        private int _headerSize;
        private int _perPacketSampleCount;
        /// <summary>
        /// Position channels in file order; the export mask and _sourceChannelOffsets follow this
        /// order.
        /// </summary>
        private ChannelType[] _sourceChannels;
        /// <summary>
        /// Indexed by axis (Pos0 at 0), not by file order; axes the file lacks stay null.
        /// </summary>
        private string[] _sourceChannelNames;
        private long[] _sourceChannelOffsets;
        private int _packetSize;
        private int _frequency;

        public MainWindow()
        {
            // Writes the .aws association for the current user only when none exists or it already
            // holds the type name written below, so another program's association is left alone.
            // The open command then points at this executable, with %1 as the file argument.
            using (var key = Registry.CurrentUser.OpenSubKey(@"Software\Classes\.aws"))
            {
                if (key == null || (string)key.GetValue(null) == "Veltrano.WAVEExport")
                {
                    var keyAdded = key == null;
                    if (key != null) key.Dispose();
                    using (var key2 = Registry.CurrentUser.CreateSubKey(@"Software\Classes\.aws"))
                        key2.SetValue(null, "Veltrano.WAVEExport");
                    using (var key2 = Registry.CurrentUser.CreateSubKey(@"Software\Classes\Veltrano.WAVEExport\shell\open\command"))
                        key2.SetValue("", "\"" + Assembly.GetExecutingAssembly().Location + "\" \"%1\"");
                    if (keyAdded)
                        SHChangeNotify(0x08000000, 0x0000, IntPtr.Zero, IntPtr.Zero);
                }
            }

            // Skip(1) drops the executable path. No argument opens an empty window, and one
            // existing file is loaded.
            var args = Environment.GetCommandLineArgs().Skip(1).ToArray();
            if (args.Length > 1
                || (args.Length == 1 && !File.Exists(args[0])))
            {
                MessageBox.Show(
                    "A single filename is accepted argument",
                    "Error",
                    MessageBoxButton.OK,
                    MessageBoxImage.Hand
                );
                // Shutdown does not end the constructor, so the return keeps InitializeComponent
                // from running.
                Application.Current.Shutdown();
                return;
            }
            InitializeComponent();
            if (args.Length == 1)
                LoadHeader(_sourceFile = args[0]);
        }

        private void LoadHeader(string fileName)
        {
            _saveDialog.FileName = Path.ChangeExtension(fileName, _saveDialog.DefaultExt);
            DateTime recordTime;
            int frequency;
            GetFileStatsForUI(fileName, out recordTime, out _sourceChannels, out _sourceChannelNames, out _sourceChannelOffsets, out frequency);
            _frequency = frequency;
            // Needs _perPacketSampleCount from the parse above; for example, 100 samples and 3
            // channels give 8 + (8 + 4 * 99) * 3 = 1220 bytes.
            _packetSize = 8 + (8 + 4 * (_perPacketSampleCount - 1)) * _sourceChannels.Length;
            var md = App.MainWindowData;
            md.RecordTime = recordTime;
            md.Filename = Path.GetFileNameWithoutExtension(fileName);
            md.KHz = frequency / 1000;
            md.AxisNames = _sourceChannelNames.Select(x => x != null ? " - " + x : null).ToList();
            md.Start = 0;
            // Length in seconds. For example, 1220000 data bytes / 1220 = 1000 packets, * 100 =
            // 100000 samples, / 10000 Hz = 10, so End is 10.
            var indexEnd = (double)(new FileInfo(fileName).Length - _headerSize) / _packetSize * _perPacketSampleCount / frequency;
            md.End = (int)Math.Ceiling(indexEnd);
            // Going through 2 makes Samples change on every load, even when it already held 1,
            // before it settles at 1 so that every sample is kept.
            md.Samples = 2;
            md.Samples = 1;

            Axis1.IsEnabled = _sourceChannels.Contains(ChannelType.Pos0);
            Axis2.IsEnabled = _sourceChannels.Contains(ChannelType.Pos1);
            Axis3.IsEnabled = _sourceChannels.Contains(ChannelType.Pos2);
            Axis1.IsChecked = Axis1.IsEnabled;
            Axis2.IsChecked = Axis2.IsEnabled;
            Axis3.IsChecked = Axis3.IsEnabled;
            SelectFile.Visibility = Visibility.Hidden;
            FileInfo.Visibility = Visibility.Visible;
            Export.IsEnabled = true;
        }

        /// <summary>
        /// Reads the header up to its first empty line, skipping the first line and splitting the
        /// rest at ': ' into key and value; only Date, Channels, SampleInterval and SampleCount are
        /// used. It also sets _headerSize and _perPacketSampleCount directly.
        /// </summary>
        private void GetFileStatsForUI(string file, out DateTime recorded, out ChannelType[] channels, out string[] channelNames, out long[] channelOffsets, out int frequency)
        {
            recorded = DateTime.MinValue;
            frequency = 0;
            channels = null;
            channelNames = new string[3];
            channelOffsets = new long[3];
            using (var sr = new StreamReader(file))
            {
                // Each line adds its byte count in the reader's encoding plus 2 for the line
                // break, so a 10-byte line adds 12; the total is where the binary data begins.
                _headerSize = sr.CurrentEncoding.GetByteCount(sr.ReadLine()) + 2;
                while (true)
                {
                    var line = sr.ReadLine();
                    _headerSize += sr.CurrentEncoding.GetByteCount(line) + 2;
                    if (line == string.Empty) return;
                    var separatorIndex = line.IndexOf(':');
                    var value = line.Substring(separatorIndex + 2);
                    switch (line.Substring(0, separatorIndex))
                    {
                        case "Date":
                            recorded = DateTime.Parse(value);
                            break;
                        case "Channels":
                            var channelsList = new List<ChannelType>();
                            // Entries split at ';', and each holds comma-separated key=value pairs
                            // with URL-escaped values. For example,
                            // 'id=Pos0,name=X%20axis,offs=12' gives name 'X axis' and offset 12. A
                            // repeated key in one entry makes ToDictionary throw.
                            foreach (var channel in value.Split(';').Select(x => x.Trim().Split(',').Select(y => y.Split('=')).ToDictionary(y => y[0], y => Uri.UnescapeDataString(y[1]))))
                                switch (channel["id"])
                                {
                                    case "Time":
                                        break;
                                    case "Pos0":
                                        channelNames[0] = channel["name"];
                                        channelOffsets[channelsList.Count] = long.Parse(channel["offs"]);
                                        channelsList.Add(ChannelType.Pos0);
                                        break;
                                    case "Pos1":
                                        channelNames[1] = channel["name"];
                                        channelOffsets[channelsList.Count] = long.Parse(channel["offs"]);
                                        channelsList.Add(ChannelType.Pos1);
                                        break;
                                    case "Pos2":
                                        channelNames[2] = channel["name"];
                                        channelOffsets[channelsList.Count] = long.Parse(channel["offs"]);
                                        channelsList.Add(ChannelType.Pos2);
                                        break;
                                    default:
                                        throw new NotSupportedException();
                                }
                            channels = channelsList.ToArray();
                            break;
                        case "SampleInterval":
                            // For example, SampleInterval 100 gives 10000 Hz; 0 throws, and values
                            // above 1000000 give 0.
                            frequency = 1000000 / int.Parse(value);
                            break;
                        case "SampleCount":
                            _perPacketSampleCount = int.Parse(value);
                            break;
                        default:
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Streams packets after the header and keeps samples whose whole second lies in [Start,
        /// End) and whose overall index is a multiple of Samples. For each, it writes the time plus
        /// the offset-corrected values of the masked channels. channels, channelOffsets and data
        /// all follow file order.
        /// </summary>
        private void DecodeFile(string sourceFileName, string destFileName, int headerSize, bool[] channels, long[] channelOffsets)
        {
            var packet = new byte[_packetSize * 1024];
            var data = Enumerable.Range(0, channels.Length).Select(x => new long[_perPacketSampleCount * 1024]).ToArray();
            using (var sourceFile = File.OpenRead(sourceFileName))
            {
                sourceFile.Position = headerSize;
                var destFile = new StreamWriter(destFileName);
                long currentSample = 0;
                var md = App.MainWindowData;
                int fileCount = 0;
                // Header rows go only into the first file; split files hold data lines only.
                destFile.WriteLine($"Frequency [kHz];{md.TargetSamplerate}");
                destFile.WriteLine($"Start of Measurement;{md.RecordTime:F}");
                destFile.WriteLine($"Unit Time;s");
                destFile.WriteLine($"Unit Position;pm");
                destFile.WriteLine();
                destFile.WriteLine("Time;" + string.Join(";", _destinationChannels.Select(x =>
                {
                    switch (x)
                    {
                        case ChannelType.Pos0:
                            return _sourceChannelNames[0];
                        case ChannelType.Pos1:
                            return _sourceChannelNames[1];
                        case ChannelType.Pos2:
                            return _sourceChannelNames[2];
                        default:
                            throw new NotImplementedException();
                    }
                })));
                // After the flush, BaseStream.Position is the header's byte size, which counts
                // toward the first file's limit.
                destFile.Flush();
                var currentFileSize = destFile.BaseStream.Position;
                while (true)
                {
                    var packetCount = sourceFile.Read(packet, 0, packet.Length) / _packetSize;
                    if (packetCount == 0) break;
                    StreamDecoder.Decode(packet, 0, packetCount, _perPacketSampleCount, data);
                    var sampleCount = packetCount * _perPacketSampleCount;
                    for (int i = 0; i < sampleCount; i++)
                    {
                        // Compares integer seconds; for example, at 10000 Hz with Start 2, End 3
                        // and Samples 4, samples 20000, 20004, ... 29996 are written.
                        if (currentSample / _frequency >= md.Start
                            && currentSample / _frequency < md.End
                            && currentSample % md.Samples == 0)
                        {
                            string line = (currentSample / (decimal)_frequency).ToString();
                            for (int j = 0; j < channels.Length; j++)
                                if (channels[j])
                                    line += ";" + (data[j][i] - channelOffsets[j]);
                            // 1024L keeps the product in long, since the default 2048 MiB is
                            // 2147483648, above int's range. The size counts characters plus 2 per
                            // line.
                            if (currentFileSize + line.Length + 2 >= md.MaxFileSize * 1024L * 1024L)
                            {
                                destFile.Dispose();
                                // Later files put a counter before the extension: out.csv, then
                                // out1.csv, out2.csv.
                                destFile = new StreamWriter(Path.ChangeExtension(destFileName, null) + $"{++fileCount}{Path.GetExtension(destFileName)}");
                                currentFileSize = 0;
                            }
                            destFile.WriteLine(line);
                            currentFileSize += line.Length + 2;
                        }
                        currentSample++;
                    }
                }
                destFile.Dispose();
            }
        }

        /// <summary>
        /// Exports on the UI thread, so the window does not respond until DecodeFile returns. The
        /// mask is true where a file channel is ticked.
        /// </summary>
        private void Export_Click(object sender, RoutedEventArgs e)
        {
            if (_saveDialog.ShowDialog() == true)
            {
                this.Cursor = Cursors.Wait;
                DecodeFile(_sourceFile, _saveDialog.FileName, _headerSize, _sourceChannels.Select(x => _destinationChannels.Contains(x)).ToArray(), _sourceChannelOffsets);
                this.Cursor = null;
                MessageBox.Show(
                    "File was successfully exported.",
                    "Export Finished",
                    MessageBoxButton.OK,
                    MessageBoxImage.Information
                );
            }
        }

        private void Axis_Checked(object sender, RoutedEventArgs e)
        {
            _destinationChannels.Clear();
            if (Axis1.IsChecked == true)
                _destinationChannels.Add(ChannelType.Pos0);
            if (Axis2.IsChecked == true)
                _destinationChannels.Add(ChannelType.Pos1);
            if (Axis3.IsChecked == true)
                _destinationChannels.Add(ChannelType.Pos2);
        }

        private void Grid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (_openDialog.ShowDialog() == true)
                LoadHeader(_sourceFile = _openDialog.FileName);
        }
    }
}
