/*
 * Holds the values the main window shows and the export reads: record time, file name, rate, axis
 * names, a time range in seconds, a decimation step and a maximum output file size. Setters pass
 * through the base class's SetProperty, and those of KHz and Samples also raise a change for the
 * derived TargetSamplerate.
 */
using System;
using System.Collections.Generic;
using Attocube.Common.Ui;

namespace IDS.Blog2Csv
{
    public class MainWindowData : BindableBase
    {
        #region Backing Field

        private DateTime _recordTime;
        private string _filename;
        private int _kHz;
        private List<string> _axisNames;

        /// <summary>
        /// Whole seconds; the export keeps samples from Start up to but not including End.
        /// </summary>
        private int _start;
        private int _end;
        /// <summary>
        /// Keeps every n-th sample, so 4 keeps samples 0, 4, 8 and so on, and 1 keeps all.
        /// </summary>
        private int _targetSamples = 1;

        /// <summary>
        /// In MiB; the export starts a new file before a line would reach this size.
        /// </summary>
        private int _maxFileSize = 2048;

        #endregion

        #region Binding Properties

        public DateTime RecordTime
        {
            get
            {
                return _recordTime;
            }
            set
            {
                SetProperty(ref _recordTime, value);
            }
        }

        public string Filename
        {
            get
            {
                return _filename;
            }
            set
            {
                SetProperty(ref _filename, value);
            }
        }

        /// <summary>
        /// Whole kilohertz, so a rate below 1000 Hz shows as 0 here; the export times samples by
        /// the file's rate in Hz.
        /// </summary>
        public int KHz
        {
            get
            {
                return _kHz;
            }
            set
            {
                SetProperty(ref _kHz, value);
                FirePropertyChanged("TargetSamplerate");
            }
        }

        public int Start
        {
            get
            {
                return _start;
            }
            set
            {
                SetProperty(ref _start, value);
            }
        }

        public int End
        {
            get
            {
                return _end;
            }
            set
            {
                // LoadHeader sets it from the file length rounded up, so a last partial second is
                // included.
                SetProperty(ref _end, value);
            }
        }

        public List<string> AxisNames
        {
            get
            {
                return _axisNames;
            }
            set
            {
                SetProperty(ref _axisNames, value);
            }
        }

        public int Samples
        {
            get
            {
                return _targetSamples;
            }
            set
            {
                SetProperty(ref _targetSamples, value);
                FirePropertyChanged("TargetSamplerate");
            }
        }

        #endregion

        #region Calculated Properties

        public float TargetSamplerate
        {
            get
            {
                // For example, 10 kHz with Samples 4 gives 2.5.
                return (float)KHz / _targetSamples;
            }
        }

        public int MaxFileSize
        {
            get
            {
                return _maxFileSize;
            }
            set
            {
                SetProperty(ref _maxFileSize, value);
            }
        }
        #endregion

    }
}
