/*
 * Steps through the frames of a multi-frame image, wrapping to the first frame after the last or,
 * with ReverseAtEnd set, reversing direction at either end. GetNextFrame moves the shared index
 * and passes it to GetFrame, which selects that frame and returns a clone.
 */
using System.Drawing;
using System.Drawing.Imaging;

namespace NorvoNor
{
    public class AnimatedImage
    {
        private Image m_oImage;
        private FrameDimension m_oDimension;
        private int m_iFrameCount;
        /// <summary>
        /// Starts before frame 0 so the first GetNextFrame call returns frame 0.
        /// </summary>
        private int m_iCurrentFrame = -1;
        private int m_iStep = 1;
        private bool m_bReverse;

        public AnimatedImage(Image oImage)
        {
            m_oImage = oImage;
            m_oDimension = new FrameDimension(m_oImage.FrameDimensionsList[0]);
            m_iFrameCount = m_oImage.GetFrameCount(m_oDimension);
        }

        public bool ReverseAtEnd
        {
            get { return m_bReverse; }
            set { m_bReverse = value; }
        }

        public Image GetNextFrame()
        {
            m_iCurrentFrame += m_iStep;

            //reset to first frame if last frame has been reached
            if (m_iCurrentFrame >= m_iFrameCount || (m_iCurrentFrame < 1 && m_iStep < 0))
            {
                if (m_bReverse)
                {
                    m_iStep *= -1;
                    // With 4 frames, reaching index 4 flips the step to -1, and this line steps
                    // back to index 3.
                    m_iCurrentFrame += m_iStep;
                }
                else
                {
                    m_iCurrentFrame = 0;
                }
            }

            return GetFrame(m_iCurrentFrame);
        }

        public Image GetFrame(int index)
        {
            m_oImage.SelectActiveFrame(m_oDimension, index);
            return (Image)m_oImage.Clone();
        }
    }
}
