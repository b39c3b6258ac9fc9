/*
 * Computes where images go on a slide 720 units wide, returning one rectangle per image for a
 * chosen TemplateOption. LayoutTemplate holds three settings, available height, header offset and
 * gap, which start at 420, 80 and 20 and can be changed through its properties before
 * GetImageLayout is called. Each call reads their current values and builds fresh ImageLayout
 * objects, so changing a property later does not alter lists already returned. Within a grid, n
 * images along an axis each get (extent − (n+1)·gap)/n, and column k from zero starts at k·width +
 * (k+1)·gap. Outside TEMPLATE1, row r from zero starts at headerOffset + (r+1)·gap + r·height.
 */
using System;
using System.Collections.Generic;
using Agilent.AriaMx.Infrastructure;
using System.Windows;

namespace Agilent.AriaMx.Module.Reports
{
    public class LayoutTemplate
    {
        /// <summary>
        /// The slide_ width
        /// </summary>
        private const float SLIDE_WIDTH = 720.0f;

        /// <summary>
        /// The slide_ height
        /// </summary>
        private const float SLIDE_HEIGHT = 420.0f;

        /// <summary>
        /// The default header offset
        /// </summary>
        private const float DEFAULT_HEADER_OFFSET = 80.0f;

        /// <summary>
        /// The default gap
        /// </summary>
        private const float DEFAULT_GAP = 20.0f;

        /// <summary>
        /// The m_available height
        /// </summary>
        float m_availableHeight;
        /// <summary>
        /// The m_header offset
        /// </summary>
        float m_headerOffset;
        /// <summary>
        /// The m_gap
        /// </summary>
        float m_gap;

        /// <summary>
        /// Initializes a new instance of the <see cref="LayoutTemplate"/> class.
        /// </summary>
        public LayoutTemplate()
        {
            // Available height starts at the full slide height, not the height left under the
            // header, and heights are cut from it while tops are shifted by the header. With all
            // defaults a TEMPLATE2 image therefore spans vertically from 100 to 480.
            m_availableHeight = SLIDE_HEIGHT;
            // The header offset is added to every top offset except in TEMPLATE1. It never enters
            // a width or height calculation.
            m_headerOffset = DEFAULT_HEADER_OFFSET;
            // The same gap serves as the outer margin and as the spacing between neighbouring
            // images, so one value controls both.
            m_gap = DEFAULT_GAP;
        }

        /// <summary>
        /// Gets or sets the available hight.
        /// </summary>
        /// <value>
        /// The available hight.
        /// </value>
        public float AvailableHight
        {
            // No range check here. A value below twice the gap gives negative image heights: 30
            // with gap 20 makes the TEMPLATE1 height −10. Returning early on an equal value has
            // the same effect as assigning it again.
            set
            {
                if (m_availableHeight == value)
                    return;
                else
                {
                    m_availableHeight = value;
                }
            }

            get
            {
                return m_availableHeight;
            }
        }

        /// <summary>
        /// Gets or sets the header offset.
        /// </summary>
        /// <value>
        /// The header offset.
        /// </value>
        public float HeaderOffset
        {
            get
            {
                return m_headerOffset;
            }
            // Any value is accepted, including negatives, which move every row upward by the same
            // amount. Widths and heights are unaffected.
            set
            {
                if (m_headerOffset == value)
                    return;
                else
                {
                    m_headerOffset = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the gap.
        /// </summary>
        /// <value>
        /// The gap.
        /// </value>
        /// <exception cref="System.ArgumentOutOfRangeException">GapLessThanZeroError is less than zero.</exception>
        public float Gap
        {

            get
            {
                return m_gap;
            }
            // The equality check runs before the range check. The field only ever holds the
            // default 20 or a value that already passed the check, so an equal value cannot be
            // negative and skipping validation for it loses nothing.
            set
            {
                if (m_gap == value)
                    return;
                else
                {
                    // Zero is allowed and gives images with no margin or spacing. For example,
                    // TEMPLATE7 with gap 0 yields four 360×210 cells at (0, header) and (360,
                    // header), and so on.
                    if (value < 0.0)
                        throw new ArgumentOutOfRangeException(Agilent.AriaMx.Localization.LocalizationManager.GetLocalizedString("GapLessThanZeroError"));
                    m_gap = value;
                }
            }
        }

        /// <summary>
        /// Returns a new list on each call, ordered row by row from the top and left to right
        /// within a row. Returns null for an option that has no case, so callers that index into
        /// the result need to handle null.
        /// </summary>
        public List<ImageLayout> GetImageLayout(TemplateOption option)
        {
            switch(option)
            {
                // This is the only case whose top ignores the header offset. The top is twice the
                // gap, so defaults give a 680×380 image at left 20, top 40.
                case TemplateOption.TEMPLATE1:
                    ImageLayout img1 = new ImageLayout();
                    img1.Height = m_availableHeight - 2.0f * m_gap;
                    img1.Width = SLIDE_WIDTH - 2.0f * m_gap;
                    img1.LeftOffset = m_gap;
                    img1.TopOffset = m_gap * 2.0f;
                    return new List<ImageLayout>() { img1 };

                // Same size as TEMPLATE1 but placed below the header. Defaults give 680×380 at
                // left 20, top 80 + 20 = 100.
                case TemplateOption.TEMPLATE2:
                    ImageLayout img2 = new ImageLayout();
                    img2.Height = m_availableHeight - 2.0f * m_gap;
                    img2.Width = SLIDE_WIDTH - 2.0f * m_gap;
                    img2.LeftOffset = m_gap;
                    img2.TopOffset = m_headerOffset + m_gap;
                    return new List<ImageLayout>() { img2 };

                // Two columns side by side: width (720 − 60)/2 = 330 at lefts 20 and 370. The
                // right edge lands at 700, leaving one gap to the slide edge.
                case TemplateOption.TEMPLATE3:
                    ImageLayout img3 = new ImageLayout();
                    img3.Width = (SLIDE_WIDTH - 3.0f * m_gap) / 2.0f;
                    img3.Height = m_availableHeight - 2.0f * m_gap;
                    img3.LeftOffset = m_gap;
                    img3.TopOffset = m_headerOffset + m_gap;

                    ImageLayout img4 = new ImageLayout();
                    img4.Width = img3.Width;
                    img4.Height = img3.Height;
                    // Second column left is one width plus two gaps, i.e. the first column's right
                    // edge (20 + 330) plus one gap = 370.
                    img4.LeftOffset = img4.Width + 2.0f * m_gap;
                    img4.TopOffset = img3.TopOffset;
                    return new List<ImageLayout>() { img3, img4 };

                // Two full-width rows, 680 wide and (420 − 60)/2 = 180 high, with tops at 100 and
                // 300.
                case TemplateOption.TEMPLATE4:
                    ImageLayout img5 = new ImageLayout();
                    img5.Width = SLIDE_WIDTH - 2.0f * m_gap;
                    img5.Height = (m_availableHeight - 3.0f * m_gap) / 2.0f;
                    img5.LeftOffset = m_gap;
                    img5.TopOffset = m_headerOffset + m_gap;

                    ImageLayout img6 = new ImageLayout();
                    img6.Width = img5.Width;
                    img6.Height = img5.Height;
                    img6.LeftOffset = img5.LeftOffset;
                    // Second row top is header + top gap + first height + gap between rows: 80 +
                    // 180 + 40 = 300.
                    img6.TopOffset = img6.Height + m_headerOffset + 2.0f * m_gap;
                    return new List<ImageLayout>() { img5, img6 };

                // One image in the top row and two below, all 330×180.
                case TemplateOption.TEMPLATE5:
                    ImageLayout img7 = new ImageLayout();
                    img7.Width = (SLIDE_WIDTH - 3.0f * m_gap) / 2.0f;
                    img7.Height = (m_availableHeight - 3.0f * m_gap) / 2.0f;
                    // The lone image's left is (slide width − 2·gap − width)/2. Defaults give (720
                    // − 40 − 330)/2 = 175, so it spans 175 to 505.
                    img7.LeftOffset = (SLIDE_WIDTH - 2.0f * m_gap - img7.Width) / 2.0f;
                    img7.TopOffset = m_headerOffset + m_gap;

                    ImageLayout img8 = new ImageLayout();
                    img8.Width = img7.Width;
                    img8.Height = img7.Height;
                    img8.LeftOffset = m_gap;
                    // Bottom row top is header + 2 gaps + one height: 80 + 40 + 180 = 300.
                    img8.TopOffset = m_headerOffset + 2.0f * m_gap + img7.Height;

                    ImageLayout img9 = new ImageLayout();
                    img9.Width = img7.Width;
                    img9.Height = img7.Height;
                    // Same column offset as the second column in the other grids: 330 + 40 = 370.
                    img9.LeftOffset = img9.Width + 2.0f * m_gap;
                    img9.TopOffset = img8.TopOffset;

                    return new List<ImageLayout>() { img7, img8, img9 };

                // The reverse of TEMPLATE5. Two images on top at lefts 20 and 370, then the lone
                // one below at left 175, top 300.
                case TemplateOption.TEMPLATE6:
                    ImageLayout img52 = new ImageLayout();
                    img52.Width = (SLIDE_WIDTH - 3.0f * m_gap) / 2.0f;
                    img52.Height = (m_availableHeight - 3.0f * m_gap) / 2.0f;
                    img52.LeftOffset = m_gap;
                    img52.TopOffset = m_headerOffset + m_gap;

                    ImageLayout img53 = new ImageLayout();
                    img53.Width = img52.Width;
                    img53.Height = img52.Height;
                    img53.LeftOffset = img52.Width + 2.0f * m_gap;
                    img53.TopOffset = img52.TopOffset;

                    ImageLayout img54 = new ImageLayout();
                    img54.Width = img52.Width;
                    img54.Height = img52.Height;
                    img54.LeftOffset = (SLIDE_WIDTH - 2.0f * m_gap - img52.Width) / 2.0f;
                    img54.TopOffset = m_headerOffset + 2.0f * m_gap + img52.Height;

                    return new List<ImageLayout>() { img52, img53, img54 };

                // A 2×2 grid of 330×180 cells at lefts 20 and 370 and tops 100 and 300.
                case TemplateOption.TEMPLATE7:
                    ImageLayout img10 = new ImageLayout();
                    img10.Width = (SLIDE_WIDTH - 3.0f * m_gap) / 2.0f;
                    img10.Height = (m_availableHeight - 3.0f * m_gap) / 2.0f;
                    img10.LeftOffset = m_gap;
                    img10.TopOffset = m_headerOffset + m_gap;

                    ImageLayout img11 = new ImageLayout();
                    img11.Width = img10.Width;
                    img11.Height = img10.Height;
                    img11.LeftOffset = img11.Width + 2.0f * m_gap;
                    img11.TopOffset = img10.TopOffset;

                    ImageLayout img12 = new ImageLayout();
                    img12.Width = img10.Width;
                    img12.Height = img10.Height;
                    img12.LeftOffset = m_gap;
                    // Reads img12.Height, which the line above copied from img10. That assignment
                    // must come first, or the height would still be 0 and the top would be 80 + 40
                    // = 120 instead of 300.
                    img12.TopOffset = m_headerOffset + 2.0f * m_gap + img12.Height;

                    ImageLayout img13 = new ImageLayout();
                    img13.Width = img10.Width;
                    img13.Height = img10.Height;
                    img13.LeftOffset = img11.LeftOffset;
                    img13.TopOffset = img12.TopOffset;

                    return new List<ImageLayout>() { img10, img11, img12, img13 };

                // Three rows of height (420 − 4·20)/3 ≈ 113.33. The lone image on top uses left
                // 175, then two rows of two follow at tops ≈ 233.33 and ≈ 366.67.
                case TemplateOption.TEMPLATE8:
                    ImageLayout img14 = new ImageLayout();
                    img14.Width = (SLIDE_WIDTH - 3.0f * m_gap) / 2.0f;
                    img14.Height = (m_availableHeight - 4.0f * m_gap) / 3.0f;
                    img14.LeftOffset = (SLIDE_WIDTH - 2.0f * m_gap - img14.Width) / 2.0f;
                    img14.TopOffset = m_headerOffset + m_gap;

                    ImageLayout img15 = new ImageLayout();
                    img15.Width = img14.Width;
                    img15.Height = img14.Height;
                    img15.LeftOffset = m_gap;
                    img15.TopOffset = m_headerOffset + 2.0f * m_gap + img15.Height;

                    ImageLayout img16 = new ImageLayout();
                    img16.Width = img14.Width;
                    img16.Height = img14.Height;
                    img16.LeftOffset = img16.Width + 2.0f * m_gap;
                    img16.TopOffset = img15.TopOffset;

                    ImageLayout img17 = new ImageLayout();
                    img17.Width = img14.Width;
                    img17.Height = img14.Height;
                    img17.LeftOffset = m_gap;
                    // Third row top is header + 3 gaps + 2 heights: 80 + 60 + 226.67 ≈ 366.67.
                    img17.TopOffset = m_headerOffset + 3.0f * m_gap + img15.Height * 2.0f;

                    ImageLayout img18 = new ImageLayout();
                    img18.Width = img14.Width;
                    img18.Height = img14.Height;
                    img18.LeftOffset = img16.LeftOffset;
                    img18.TopOffset = img17.TopOffset;

                    return new List<ImageLayout>() { img14, img15, img16, img17, img18 };

                // Rows of two, two and one. The single image in the last row sits in the left
                // column at left 20, rather than using the lone-image offset of TEMPLATE5.
                case TemplateOption.TEMPLATE9:
                    ImageLayout img19 = new ImageLayout();
                    img19.Width = (SLIDE_WIDTH - 3.0f * m_gap) / 2.0f;
                    img19.Height = (m_availableHeight - 4.0f * m_gap) / 3.0f;
                    img19.LeftOffset = m_gap;
                    img19.TopOffset = m_headerOffset + m_gap;

                    ImageLayout img20 = new ImageLayout();
                    img20.Width = img19.Width;
                    img20.Height = img19.Height;
                    img20.LeftOffset = img20.Width + 2.0f * m_gap;
                    img20.TopOffset = img19.TopOffset;

                    ImageLayout img21 = new ImageLayout();
                    img21.Width = img19.Width;
                    img21.Height = img19.Height;
                    img21.LeftOffset = m_gap;
                    img21.TopOffset = m_headerOffset + 2.0f * m_gap + img21.Height;

                    ImageLayout img22 = new ImageLayout();
                    img22.Width = img19.Width;
                    img22.Height = img19.Height;
                    img22.LeftOffset = img20.LeftOffset;
                    img22.TopOffset = img21.TopOffset;

                    ImageLayout img23 = new ImageLayout();
                    img23.Width = img19.Width;
                    img23.Height = img19.Height;
                    img23.LeftOffset = img19.LeftOffset;
                    // Uses img20's height, which equals every image's height here: 80 + 60 +
                    // 2·113.33 ≈ 366.67.
                    img23.TopOffset = m_headerOffset + 3.0f * m_gap + img20.Height * 2.0f;

                    return new List<ImageLayout>() { img19, img20, img21, img22, img23 };

                // Three columns of width (720 − 80)/3 ≈ 213.33 at lefts 20, ≈ 253.33 and ≈ 486.67,
                // in two rows 180 high.
                case TemplateOption.TEMPLATE10:
                    ImageLayout img24 = new ImageLayout();
                    img24.Width = (SLIDE_WIDTH - 4.0f * m_gap) / 3.0f;
                    img24.Height = (m_availableHeight - 3.0f * m_gap) / 2.0f;
                    img24.LeftOffset = m_gap;
                    img24.TopOffset = m_headerOffset + m_gap;

                    ImageLayout img25 = new ImageLayout();
                    img25.Width = img24.Width;
                    img25.Height = img24.Height;
                    img25.LeftOffset = img25.Width + 2.0f * m_gap;
                    img25.TopOffset = img24.TopOffset;

                    ImageLayout img26 = new ImageLayout();
                    img26.Width = img24.Width;
                    img26.Height = img24.Height;
                    // Third column left is 2 widths + 3 gaps: 426.67 + 60 ≈ 486.67, giving a right
                    // edge of 700.
                    img26.LeftOffset = 2.0f * img25.Width + 3.0f * m_gap;
                    img26.TopOffset = img24.TopOffset;

                    ImageLayout img27 = new ImageLayout();
                    img27.Width = img24.Width;
                    img27.Height = img24.Height;
                    img27.LeftOffset = m_gap;
                    img27.TopOffset = m_headerOffset + img25.Height + 2.0f * m_gap;

                    ImageLayout img28 = new ImageLayout();
                    img28.Width = img24.Width;
                    img28.Height = img24.Height;
                    img28.LeftOffset = img25.LeftOffset;
                    img28.TopOffset = img27.TopOffset;

                    ImageLayout img29 = new ImageLayout();
                    img29.Width = img24.Width;
                    img29.Height = img24.Height;
                    img29.LeftOffset = img26.LeftOffset;
                    img29.TopOffset = img27.TopOffset;

                    return new List<ImageLayout>() { img24, img25, img26, img27, img28, img29 };

                // Two columns by three rows: six cells of 330 × ≈ 113.33 at tops 100, ≈ 233.33 and
                // ≈ 366.67.
                case TemplateOption.TEMPLATE11:
                    ImageLayout img30 = new ImageLayout();
                    img30.Width = (SLIDE_WIDTH - 3.0f * m_gap) / 2.0f;
                    img30.Height = (m_availableHeight - 4.0f * m_gap) / 3.0f;
                    img30.LeftOffset = m_gap;
                    img30.TopOffset = m_headerOffset + m_gap;

                    ImageLayout img31 = new ImageLayout();
                    img31.Width = img30.Width;
                    img31.Height = img30.Height;
                    img31.LeftOffset = img31.Width + 2.0f * m_gap;
                    img31.TopOffset = img30.TopOffset;

                    ImageLayout img32 = new ImageLayout();
                    img32.Width = img30.Width;
                    img32.Height = img30.Height;
                    img32.LeftOffset = m_gap;
                    img32.TopOffset = m_headerOffset + 2.0f * m_gap + img32.Height;

                    ImageLayout img33 = new ImageLayout();
                    img33.Width = img30.Width;
                    img33.Height = img30.Height;
                    img33.LeftOffset = img31.LeftOffset;
                    img33.TopOffset = img32.TopOffset;

                    ImageLayout img34 = new ImageLayout();
                    img34.Width = img30.Width;
                    img34.Height = img30.Height;
                    img34.LeftOffset = m_gap;
                    img34.TopOffset = m_headerOffset + 3.0f * m_gap + 2.0f * img32.Height;

                    ImageLayout img35 = new ImageLayout();
                    img35.Width = img30.Width;
                    img35.Height = img30.Height;
                    img35.LeftOffset = img31.LeftOffset;
                    img35.TopOffset = img34.TopOffset;

                    return new List<ImageLayout>() { img30, img31, img32, img33, img34, img35 };

                // Four columns of width (720 − 100)/4 = 155 at lefts 20, 195, 370 and 545, in two
                // rows 180 high at tops 100 and 300.
                case TemplateOption.TEMPLATE12:
                    ImageLayout img36 = new ImageLayout();
                    img36.Width = (SLIDE_WIDTH - 5.0f * m_gap) / 4.0f;
                    img36.Height = (m_availableHeight - 3.0f * m_gap) / 2.0f;
                    img36.LeftOffset = m_gap;
                    img36.TopOffset = m_headerOffset + m_gap;

                    ImageLayout img37 = new ImageLayout();
                    img37.Width = img36.Width;
                    img37.Height = img36.Height;
                    img37.LeftOffset = img37.Width + 2.0f * m_gap;
                    img37.TopOffset = img36.TopOffset;

                    ImageLayout img38 = new ImageLayout();
                    img38.Width = img36.Width;
                    img38.Height = img36.Height;
                    img38.LeftOffset = 2.0f * img37.Width + 3.0f * m_gap;
                    img38.TopOffset = img36.TopOffset;

                    ImageLayout img39 = new ImageLayout();
                    img39.Width = img36.Width;
                    img39.Height = img36.Height;
                    // Fourth column left is 3 widths + 4 gaps: 465 + 80 = 545, so its right edge
                    // is 700.
                    img39.LeftOffset = 3.0f * img37.Width + 4.0f * m_gap;
                    img39.TopOffset = img36.TopOffset;

                    ImageLayout img40 = new ImageLayout();
                    img40.Width = img36.Width;
                    img40.Height = img36.Height;
                    img40.LeftOffset = img36.LeftOffset;
                    img40.TopOffset = m_headerOffset + 2.0f * m_gap + img40.Height;

                    ImageLayout img41 = new ImageLayout();
                    img41.Width = img36.Width;
                    img41.Height = img36.Height;
                    img41.LeftOffset = img37.LeftOffset;
                    img41.TopOffset = img40.TopOffset;

                    ImageLayout img42 = new ImageLayout();
                    img42.Width = img36.Width;
                    img42.Height = img36.Height;
                    img42.LeftOffset = img38.LeftOffset;
                    img42.TopOffset = img40.TopOffset;

                    ImageLayout img43 = new ImageLayout();
                    img43.Width = img36.Width;
                    img43.Height = img36.Height;
                    img43.LeftOffset = img39.LeftOffset;
                    img43.TopOffset = img40.TopOffset;

                    return new List<ImageLayout>() { img36, img37, img38, img39, img40, img41, img42, img43 };

                // Two columns by four rows. Height is (420 − 5·20)/4 = 80, with tops at 100, 200,
                // 300 and 400.
                case TemplateOption.TEMPLATE13:
                    ImageLayout img44 = new ImageLayout();
                    img44.Width = (SLIDE_WIDTH - 3.0f * m_gap) / 2.0f;
                    img44.Height = (m_availableHeight - 5.0f * m_gap) / 4.0f;
                    img44.LeftOffset = m_gap;
                    img44.TopOffset = m_headerOffset + m_gap;

                    ImageLayout img45 = new ImageLayout();
                    img45.Width = img44.Width;
                    img45.Height = img44.Height;
                    img45.LeftOffset = img44.Width + 2.0f * m_gap;
                    img45.TopOffset = img44.TopOffset;

                    ImageLayout img46 = new ImageLayout();
                    img46.Width = img44.Width;
                    img46.Height = img44.Height;
                    img46.LeftOffset = m_gap;
                    img46.TopOffset = m_headerOffset + 2.0f * m_gap + img44.Height;

                    ImageLayout img47 = new ImageLayout();
                    img47.Width = img44.Width;
                    img47.Height = img44.Height;
                    img47.LeftOffset = img45.LeftOffset;
                    img47.TopOffset = img46.TopOffset;

                    ImageLayout img48 = new ImageLayout();
                    img48.Width = img44.Width;
                    img48.Height = img44.Height;
                    img48.LeftOffset = m_gap;
                    img48.TopOffset = m_headerOffset + 3.0f * m_gap + 2.0f * img44.Height;

                    ImageLayout img49 = new ImageLayout();
                    img49.Width = img44.Width;
                    img49.Height = img44.Height;
                    img49.LeftOffset = img45.LeftOffset;
                    img49.TopOffset = img48.TopOffset;

                    ImageLayout img50 = new ImageLayout();
                    img50.Width = img44.Width;
                    img50.Height = img44.Height;
                    img50.LeftOffset = m_gap;
                    // Fourth row top is header + 4 gaps + 3 heights: 80 + 80 + 240 = 400.
                    img50.TopOffset = m_headerOffset + 4.0f * m_gap + 3.0f * img44.Height;

                    ImageLayout img51 = new ImageLayout();
                    img51.Width = img44.Width;
                    img51.Height = img44.Height;
                    img51.LeftOffset = img45.LeftOffset;
                    img51.TopOffset = img50.TopOffset;

                    return new List<ImageLayout>() { img44, img45, img46, img47, img48, img49, img50, img51 };

                // Options without a case fall here and return null, not an empty list. That
                // includes any integer cast to TemplateOption that matches no named member.
                default:
                    return null;
            }
        }
    }
}
