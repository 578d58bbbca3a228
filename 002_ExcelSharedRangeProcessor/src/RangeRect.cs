using System;
using System.Drawing;

namespace ExcelShared.RangeProcessor
{
    /// <summary>
    /// A block of cells with inclusive start and end rows and columns; all four bounds are zero
    /// after the default constructor.
    /// </summary>
    public class RangeRect
    {
        #region constructor
        public RangeRect()
        {
            m_iRowStart = m_iColStart = m_iRowEnd = m_iColEnd = 0;
        }

        public RangeRect(Rectangle rcRange)
        {
            m_iRowStart = rcRange.Top;
            m_iColStart = rcRange.Left;
            // Rectangle.Right and Bottom are exclusive, so one is taken off to make the end
            // inclusive; a 1x1 rectangle at (3,2) gives start and end both row 3, column 2.
            m_iRowEnd = rcRange.Bottom - 1;
            m_iColEnd = rcRange.Right - 1;
        }
        public RangeRect(int iRowStart, int iColStart, int iRowEnd, int iColEnd)
        {
            m_iRowStart = iRowStart;
            m_iRowEnd = iRowEnd;
            m_iColStart = iColStart;
            m_iColEnd = iColEnd;
        }
        #endregion
        #region IsSingular
        /// <summary>
        /// Determines whether it is singular range or not. 
        /// </summary>
        /// <returns>true if it is singular.</returns>
        public bool IsSingular()
        {
            return m_iRowStart == m_iRowEnd && m_iColStart == m_iColEnd;
        }
        #endregion

        /// <summary>
        /// Checks that the rect is valid. That is, the start numbers is not greater 
        /// than the end numbers. Please note that just because it is valid that does
        /// not mean the numbered row and columns exist in Excel
        /// </summary>
        /// <returns>true if valid</returns>
        public bool IsValid()
        {
            // Start values must be non-negative and not past the end values; a single cell passes
            // because end may equal start.
            return m_iRowStart >= 0 && m_iColStart >= 0 && m_iRowEnd >= m_iRowStart && m_iColEnd >= m_iColStart;
        }

        public string GetA1()
        {
            // A single cell gives one address rather than a pair joined by a colon.
            if (IsSingular())
            {
                return ExcelRangeHelper.ConvertExcelRowColumnNumbersToA1(m_iRowStart, m_iColStart);
            }
            else
            {
                return String.Format("{0}:{1}", ExcelRangeHelper.ConvertExcelRowColumnNumbersToA1(m_iRowStart, m_iColStart),
                    ExcelRangeHelper.ConvertExcelRowColumnNumbersToA1(m_iRowEnd, m_iColEnd));
            }
        }

        #region class properties
        public int m_iRowStart { get; set; }
        public int m_iRowEnd { get; set; }
        public int m_iColStart { get; set; }
        public int m_iColEnd { get; set; }
        #endregion

        #region Equals
        public override bool Equals(object obj)
        {
            // Only another RangeRect compares by its four bounds; any other object falls back to
            // reference equality.
            if ((obj != null) && (obj is RangeRect))
            {
                RangeRect other = obj as RangeRect;

                return this.m_iColEnd == other.m_iColEnd &&
                    this.m_iColStart == other.m_iColStart &&
                    this.m_iRowEnd == other.m_iRowEnd &&
                    this.m_iRowStart == other.m_iRowStart;
            }

            return base.Equals(obj);
        }
        #endregion
    }
} // end namespace

// end of file
