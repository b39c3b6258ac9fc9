/*
 * Computes the rectangle of one chart panel from an arrangement mode (PlotArrangementMode from the
 * imported namespace), a panel index and the parent's size, and stores it in four double
 * properties. Three public methods write those properties: a paged SetPosition that adds the
 * offset of page noOfPage to Left, SetLastPagePlotPosition, which lays out a last page holding
 * one, two or three panels, and a single-view SetPosition whose Left is measured from zero. The
 * methods read only their arguments and share no state except the four backing fields they
 * overwrite. Each matched branch assigns all four values together, while an unmatched mode or
 * count returns without writing and leaves the previous rectangle in place. Callers therefore call
 * one Set method and then read Top, Left, Width and Height.
 */
using Agilent.AriaMx.ModelNew.Generic.ChartSetting;

namespace Agilent.AriaMx.Module.Analysis
{
    /// <summary>
    /// Holds the rectangle (Top, Left, Width, Height) of one chart panel. Top and Left are measured
    /// from the parent's top-left corner, and Left also includes the horizontal offset of the page
    /// the panel is on.
    /// </summary>
    public class ArrangeModePosition
    {
        #region Data Members
        /// <summary>
        /// The parameterless constructor sets nothing, so all four fields start at 0. A fresh
        /// instance reads as an empty rectangle at the origin until a Set method matches a case,
        /// and it stays that way if the first call's mode has no case.
        /// </summary>
        private double m_top;
        private double m_left;
        private double m_height;
        private double m_width;
        #endregion

        #region Construtor & Destructor
        /// <summary>
        /// Initializes a new instance of the <see cref="ArrangeModePosition"/> class.
        /// </summary>
        public ArrangeModePosition()
        {
            
        }
        #endregion
     
        #region Properties
        /// <summary>
        /// Gets or sets the top.
        /// </summary>
        /// <value>
        /// The top.
        /// </value>
        public double Top
        {
            get
            {
                return m_top;
            }
            // Writing the same value again returns early. The field is only written when the value
            // changes. No change notification is raised, so a bound view does not see updates
            // through this class.
            set
            {
                // This is exact double equality. Because NaN never equals itself, assigning NaN
                // always goes on to the write.
                if (m_top == value)
                {
                    return;
                }
                m_top = value;
            }
        }
       /// <summary>
        /// Gets or sets the height.
        /// </summary>
        /// <value>
        /// The height.
        /// </value>
        public double Height
        {
            get
            {
                return m_height;
            }
            // The setter accepts any double, including zero and negatives, and enforces no bound.
            // With a parent height of 0, every computed Top and Height is 0 and all panels
            // collapse onto one line.
            set
            {
                if (m_height == value)
                {
                    return;
                }
                m_height = value;
            }
        }
        /// <summary>
        /// Gets or sets the width.
        /// </summary>
        /// <value>
        /// The width.
        /// </value>
        public double Width
        {
            get
            {
                return m_width;
            }
            // Width is stored as given. With a parentWidth of 0, every Width and every page-based
            // Left comes out 0, so all panels pile up at the origin.
            set
            {
                if (m_width == value)
                {
                    return;
                }
                m_width = value;
            }
        }
        /// <summary>
        /// Gets or sets the left.
        /// </summary>
        /// <value>
        /// The left.
        /// </value>
        public double Left
        {
            get
            {
                return m_left;
            }
            // Left is not limited to the parent width. On page n it lies from w*(n-1) up to w*n,
            // so for a parent 800 wide, page 2 spans 800 to 1600.
            set
            {
                if (m_left == value)
                {
                    return;
                }
                m_left = value;
            }
        }
        #endregion
 
        /// <summary>
        /// Sets the position.
        /// </summary>
        /// <param name="mode">The mode.</param>
        /// <param name="index">The index.</param>
        /// <param name="parentHeight">Height of the parent.</param>
        /// <param name="parentWidth">Width of the parent.</param>
        /// <param name="noOfPage">The no of page.</param>
        public void SetPosition(PlotArrangementMode mode, int index, double parentHeight, double parentWidth, int noOfPage)
        {
            // Pages sit side by side horizontally, each parentWidth wide, so page n (counted from
            // 1) starts at parentWidth*(n-1). noOfPage must be at least 1, otherwise Left comes
            // out negative. A mode or index not listed here leaves all four values as they were.
            switch (mode)
            {
                // The Child layout ignores noOfPage, so cascaded panels always stay on the first
                // page's area.
                case PlotArrangementMode.Mode_Manual_Cascade:
                    {
                         // Each child panel is half the parent's size, centred, then moved 35
                         // units down and right per index. For example, with a 800x600 parent,
                         // index 2 gets Top 150+70=220 and Left 200+70=270. Panels past a few
                         // indices can run off the parent's edge.
                         Top = (parentHeight / 4) + 35 * index;
                        // A negative index still computes here, moving the panel up and left by 35
                        // per step. With an 800x600 parent, index -1 gives Top 115 and Left 165.
                        Left = (parentWidth / 4) + 35 * index;
                        // Width and Height never depend on index, so every cascaded panel has the
                        // same size and only its corner moves.
                        Width = (parentWidth / 2);
                        Height = (parentHeight / 2);
                        break;
                    }
                // Mode1 is one panel filling its whole page. index is never read, so every index
                // gets the same rectangle.
                case PlotArrangementMode.Mode1:
                    {
                        Top = 0;
                        // With a 1000-wide parent, page 3 gives Left 2000.
                        Left = parentWidth * (noOfPage - 1);
                        Width = parentWidth;
                        Height = parentHeight;
                        break;
                    }
                // Mode2_1 stacks two full-width panels, each half the page height. With a 1000x600
                // parent on page 1, as (Top, Left, Width, Height): index 0 is (0, 0, 1000, 300)
                // and index 1 is (300, 0, 1000, 300).
                case PlotArrangementMode.Mode2_1:
                    {
                        // index 0 is the top half and any other index is the bottom half. An index
                        // outside the layout's panel count falls into the last branch and overlaps
                        // that panel.
                        if (index == 0)
                        {
                            Top = 0;
                            Left = parentWidth * (noOfPage - 1);
                            Width = parentWidth;
                            Height = (parentHeight / 2);
                        }
                        else
                        {
                            // The second row's Top equals the first row's Height, h/2, so the two
                            // rows meet with no gap and no overlap.
                            Top = (parentHeight / 2);
                            Left = parentWidth * (noOfPage - 1);
                            Width = parentWidth;
                            Height = (parentHeight / 2);
                        }
                        break;
                    }
                // Mode2_2 puts two full-height halves side by side. Index 0 starts at the page's
                // left edge, and every other index takes the right half. With a width of 1000 on
                // page 1, the Lefts are 0 and 500.
                case PlotArrangementMode.Mode2_2:
                    {
                        if (index == 0)
                        {
                            Top = 0;
                            Left = parentWidth * (noOfPage - 1);
                            Width = (parentWidth / 2);
                            Height = parentHeight;
                        }
                        else
                        {
                            Top = 0;
                            // This equals (parentWidth/2)*(2*noOfPage-1), the form used by the
                            // other cases. With a width of 1000 on page 2: 500+1000 = 500*3 =
                            // 1500.
                            Left = (parentWidth / 2) + parentWidth * (noOfPage - 1);
                            Width = (parentWidth / 2);
                            Height = parentHeight;
                        }
                        break;
                    }
                // Mode3_1 puts one full-width panel over two half-width panels. With 1000x600 on
                // page 1, as (Top, Left, Width, Height): index 0 is (0, 0, 1000, 300), index 1 is
                // (300, 0, 500, 300), and index 2 or more is (300, 500, 500, 300).
                case PlotArrangementMode.Mode3_1:
                    {
                        if (index == 0)
                        {
                            Top = 0;
                            Left = parentWidth * (noOfPage - 1);
                            Width = parentWidth;
                            Height = (parentHeight / 2);
                        }
                        else if (index == 1)
                        {
                            Top = (parentHeight / 2);
                            Left = parentWidth * (noOfPage - 1);
                            Width = (parentWidth / 2);
                            Height = (parentHeight / 2);
                        }
                        else
                        {
                            Top = (parentHeight / 2);
                            // This is the right half of page noOfPage. With a width of 1000 on
                            // page 2: 500*(2*2-1) = 1500, which is the page start of 1000 plus
                            // half of 1000.
                            Left = (parentWidth / 2) * (2 * noOfPage - 1);
                            Width = (parentWidth / 2);
                            Height = (parentHeight / 2);
                        }
                        break;
                    }
                // Mode3_2 is Mode3_1 flipped top to bottom: two half-width panels on top (indices
                // 0 and 1) and one full-width panel below, which index 2 and every larger index
                // take.
                case PlotArrangementMode.Mode3_2:
                    {
                        if (index == 0)
                        {
                            Top = 0;
                            Left = parentWidth * (noOfPage - 1);
                            Width = (parentWidth / 2);
                            Height = (parentHeight / 2);
                        }
                        else if (index == 1)
                        {
                            Top = 0;
                            // (w/2)*(2n-1) is the horizontal midpoint of page n. On page 1 it is
                            // w/2, and with w=1000 on page 3 it is 500*5 = 2500.
                            Left = (parentWidth / 2) * (2 * noOfPage - 1);
                            Width = (parentWidth / 2);
                            Height = (parentHeight / 2);
                        }
                        else
                        {
                            Top = (parentHeight / 2);
                            Left = parentWidth * (noOfPage - 1);
                            Width = parentWidth;
                            Height = (parentHeight / 2);
                        }
                        break;
                    }
                // Mode3_3 gives index 0 a full-height panel in the left half. The right half is
                // split into two stacked quarters: index 1 on top, and index 2 or more below.
                case PlotArrangementMode.Mode3_3:
                    {
                        if (index == 0)
                        {
                            Top = 0;
                            Left = parentWidth * (noOfPage - 1);
                            Width = (parentWidth / 2);
                            Height = parentHeight;
                        }
                        else if (index == 1)
                        {
                            Top = 0;
                            Left = (parentWidth / 2) * (2 * noOfPage - 1);
                            Width = (parentWidth / 2);
                            Height = (parentHeight / 2);
                        }
                        else
                        {
                            Top = (parentHeight / 2);
                            Left = (parentWidth / 2) * (2 * noOfPage - 1);
                            Width = (parentWidth / 2);
                            Height = (parentHeight / 2);
                        }
                        break;
                    }
                // Mode3_4 mirrors Mode3_3 left to right. Indices 0 and 1 are stacked in the left
                // half, and index 2 or more gets the full-height right half.
                case PlotArrangementMode.Mode3_4:
                    {
                        if (index == 0)
                        {
                            Top = 0;
                            Left = parentWidth * (noOfPage - 1);
                            Width = (parentWidth / 2);
                            Height = (parentHeight / 2);
                        }
                        else if (index == 1)
                        {
                            Top = (parentHeight / 2);
                            Left = parentWidth * (noOfPage - 1);
                            Width = (parentWidth / 2);
                            Height = (parentHeight / 2);
                        }
                        else
                        {
                            Top = 0;
                            Left = (parentWidth / 2) * (2 * noOfPage - 1);
                            Width = (parentWidth / 2);
                            Height = parentHeight;
                        }
                        break;
                    }
                // Mode4_1 is a 2x2 grid filled row by row: index 0 top-left, 1 top-right, 2
                // bottom-left, and 3 or more bottom-right. With 800x600 on page 2, the Lefts are
                // 800 and 400*3 = 1200, the Tops are 0 and 300, and each cell is 400x300.
                case PlotArrangementMode.Mode4_1:
                    {
                        if (index == 0)
                        {
                            Top = 0;
                            Left = parentWidth * (noOfPage - 1);
                            Width = (parentWidth / 2);
                            Height = (parentHeight / 2);
                        }
                        else if (index == 1)
                        {
                            Top = 0;
                            Left = (parentWidth / 2) * (2 * noOfPage - 1);
                            Width = (parentWidth / 2);
                            Height = (parentHeight / 2);
                        }
                        else if (index == 2)
                        {
                            Top = (parentHeight / 2);
                            Left = parentWidth * (noOfPage - 1);
                            Width = (parentWidth / 2);
                            Height = (parentHeight / 2);
                        }
                        else
                        {
                            Top = (parentHeight / 2);
                            Left = (parentWidth / 2) * (2 * noOfPage - 1);
                            Width = (parentWidth / 2);
                            Height = (parentHeight / 2);
                        }
                        break;
                    }
                // Mode4_2 gives index 0 the full-width top half. Indices 1, 2, and 3 or more fill
                // the bottom half in thirds from left to right.
                case PlotArrangementMode.Mode4_2:
                    {
                        if (index == 0)
                        {
                            Top = 0;
                            Left = parentWidth * (noOfPage - 1);
                            Width = parentWidth;
                            Height = (parentHeight / 2);
                        }
                        else if (index == 1)
                        {
                            Top = (parentHeight / 2);
                            // The thirds of page n start at (w/3)*(3n-3), (w/3)*(3n-2) and
                            // (w/3)*(3n-1). With w=900 on page 2 this gives 900, 1200 and 1500.
                            Left = (parentWidth / 3) * (3 * (noOfPage - 1));
                            Width = (parentWidth / 3);
                            Height = (parentHeight / 2);
                        }
                        else if (index == 2)
                        {
                            Top = (parentHeight / 2);
                            // w/3 is a double, so a width not divisible by 3 gives fractional
                            // edges. With w=1000 on page 1, each third is about 333.33 wide and
                            // the three Lefts are 0, about 333.33 and about 666.67.
                            Left = (parentWidth / 3) * (3 * noOfPage - 2);
                            Width = (parentWidth / 3);
                            Height = (parentHeight / 2);
                        }
                        else
                        {
                            Top = (parentHeight / 2);
                            Left = (parentWidth / 3) * (3 * noOfPage - 1);
                            Width = (parentWidth / 3);
                            Height = (parentHeight / 2);
                        }
                        break;
                    }
                // Mode4_3 is Mode4_2 flipped top to bottom. Indices 0 to 2 fill the top half in
                // thirds, and index 3 or more gets the full-width bottom half.
                case PlotArrangementMode.Mode4_3:
                    {
                        if (index == 0)
                        {
                            Top = 0;
                            // (w/3)*(3(n-1)) equals the page start w*(n-1) that the other cases
                            // use, apart from floating-point rounding of w/3.
                            Left = (parentWidth / 3) * (3 * (noOfPage - 1));
                            Width = (parentWidth / 3);
                            Height = (parentHeight / 2);
                        }
                        else if (index == 1)
                        {
                            Top = 0;
                            Left = (parentWidth / 3) * (3 * noOfPage - 2);
                            Width = (parentWidth / 3);
                            Height = (parentHeight / 2);
                        }
                        else if (index == 2)
                        {
                            Top = 0;
                            Left = (parentWidth / 3) * (3 * noOfPage - 1);
                            Width = (parentWidth / 3);
                            Height = (parentHeight / 2);
                        }
                        else
                        {
                            Top = (parentHeight / 2);
                            Left = parentWidth * (noOfPage - 1);
                            Width = parentWidth;
                            Height = (parentHeight / 2);
                        }
                        break;
                    }
                // Mode4_4 gives index 0 the full-height left half. The right half is split into
                // three equal rows, filled top to bottom by indices 1, 2, and 3 or more.
                case PlotArrangementMode.Mode4_4:
                    {
                        if (index == 0)
                        {
                            Top = 0;
                            Left = parentWidth * (noOfPage - 1);
                            Width = (parentWidth / 2);
                            Height = parentHeight;
                        }
                        else if (index == 1)
                        {
                            Top = 0;
                            Left = (parentWidth / 2) * (2 * noOfPage - 1);
                            Width = (parentWidth / 2);
                            // The right column is split into thirds of the height: Top is 0, h/3
                            // and 2h/3. With h=600 that is 0, 200 and 400, each 200 high.
                            Height = (parentHeight / 3);
                        }
                        else if (index == 2)
                        {
                            Top = (parentHeight / 3);
                            Left = (parentWidth / 2) * (2 * noOfPage - 1);
                            Width = (parentWidth / 2);
                            Height = (parentHeight / 3);
                        }
                        else
                        {
                            Top = (parentHeight / 3)*2;
                            Left = (parentWidth / 2) * (2 * noOfPage - 1);
                            Width = (parentWidth / 2);
                            Height = (parentHeight / 3);
                        }
                        break;
                    }
                // Mode4_5 mirrors Mode4_4. Indices 0 to 2 are third-height panels stacked in the
                // left half, and index 3 or more takes the full-height right half.
                case PlotArrangementMode.Mode4_5:
                    {
                        if (index == 0)
                        {
                            Top = 0;
                            Left = parentWidth * (noOfPage - 1);
                            Width = (parentWidth / 2);
                            Height = (parentHeight / 3);
                        }
                        else if (index == 1)
                        {
                            Top = (parentHeight / 3);
                            Left = parentWidth * (noOfPage - 1);
                            Width = (parentWidth / 2);
                            Height = (parentHeight / 3);
                        }
                        else if (index == 2)
                        {
                            Top = (parentHeight / 3) * 2;
                            Left = parentWidth * (noOfPage - 1);
                            Width = (parentWidth / 2);
                            Height = (parentHeight / 3);
                        }
                        else
                        {
                            Top = 0;
                            Left = (parentWidth / 2) * (2 * noOfPage - 1);
                            Width = (parentWidth / 2);
                            Height = parentHeight;
                        }
                        break;
                    }
                // In Mode5_1, indices 0 to 2 run across the top row, index 3 is bottom-left and
                // index 4 or more is bottom-right. With 900x600 on page 1, the top Lefts are 0,
                // 300 and 600 (each 300 wide), and the bottom Lefts are 0 and 450 (each 450 wide),
                // all 300 high.
                case PlotArrangementMode.Mode5_1:
                    {
                        if (index == 0)
                        {
                            Top = 0;
                            Left = parentWidth * (noOfPage - 1);
                            // The top row holds three panels of a third of the width each, and the
                            // bottom row holds two halves. Index 0's Left uses the full-width page
                            // start, which is the same value as (w/3)*(3n-3).
                            Width = (parentWidth / 3);
                            Height = (parentHeight / 2);
                        }
                        else if (index == 1)
                        {
                            Top = 0;
                            Left = (parentWidth / 3) * (3 * noOfPage - 2);
                            Width = (parentWidth / 3);
                            Height = (parentHeight / 2);
                        }
                        else if (index == 2)
                        {
                            Top = 0;
                            Left = (parentWidth / 3) * (3 * noOfPage - 1);
                            Width = (parentWidth / 3);
                            Height = (parentHeight / 2);
                        }
                        else if (index == 3)
                        {
                            Top = (parentHeight / 2);
                            Left = parentWidth * (noOfPage - 1);
                            Width = (parentWidth / 2);
                            Height = (parentHeight / 2);
                        }
                        else
                        {
                            Top = (parentHeight / 2);
                            Left = (parentWidth / 2) * (2 * noOfPage - 1);
                            Width = (parentWidth / 2);
                            Height = (parentHeight / 2);
                        }
                        break;
                    }
                // Mode5_2 is Mode5_1 flipped top to bottom. Indices 0 and 1 are halves on the top
                // row, and indices 2, 3, and 4 or more are thirds on the bottom row.
                case PlotArrangementMode.Mode5_2:
                    {
                        if (index == 0)
                        {
                            Top = 0;
                            Left = parentWidth * (noOfPage - 1);
                            Width = (parentWidth / 2);
                            Height = (parentHeight / 2);
                        }
                        else if (index == 1)
                        {
                            Top = 0;
                            Left = (parentWidth / 2) * (2 * noOfPage - 1);
                            Width = (parentWidth / 2);
                            Height = (parentHeight / 2);
                        }
                        else if (index == 2)
                        {
                            Top = (parentHeight / 2);
                            Left = parentWidth * (noOfPage - 1);
                            // The widths in the two rows differ: the top row is split into halves
                            // and the bottom row into thirds.
                            Width = (parentWidth / 3);
                            Height = (parentHeight / 2);
                        }
                        else if (index == 3)
                        {
                            Top = (parentHeight / 2);
                            // With w=900, the bottom thirds start at 0, 300 and 600 on page 1, and
                            // at 900, 1200 and 1500 on page 2.
                            Left = (parentWidth / 3) * (3 * noOfPage - 2);
                            Width = (parentWidth / 3);
                            Height = (parentHeight / 2);
                        }
                        else
                        {
                            Top = (parentHeight / 2);
                            Left = (parentWidth / 3) * (3 * noOfPage - 1);
                            Width = (parentWidth / 3);
                            Height = (parentHeight / 2);
                        }
                        break;
                    }
                // In Mode5_3 with 1000x600 on page 1, the left column's Tops are 0, 200 and 400,
                // each panel 500x200. The right column starts at Left 500 with Tops 0 and 300,
                // each panel 500x300.
                case PlotArrangementMode.Mode5_3:
                    {
                        if (index == 0)
                        {
                            Top = 0;
                            Left = parentWidth * (noOfPage - 1);
                            Width = (parentWidth / 2);
                            // The left column holds three panels of a third of the height, and the
                            // right column holds two panels of half the height.
                            Height = (parentHeight / 3);
                        }
                        else if (index == 1)
                        {
                            Top = (parentHeight / 3);
                            Left = parentWidth * (noOfPage - 1);
                            Width = (parentWidth / 2);
                            Height = (parentHeight / 3);
                        }
                        else if (index == 2)
                        {
                            Top = (parentHeight / 3) * 2;
                            Left = parentWidth * (noOfPage - 1);
                            Width = (parentWidth / 2);
                            Height = (parentHeight / 3);
                        }
                        else if (index == 3)
                        {
                            Top = 0;
                            Left = (parentWidth / 2) * (2 * noOfPage - 1);
                            Width = (parentWidth / 2);
                            Height = (parentHeight / 2);
                        }
                        else
                        {
                            Top = (parentHeight / 2);
                            Left = (parentWidth / 2) * (2 * noOfPage - 1);
                            Width = (parentWidth / 2);
                            Height = (parentHeight / 2);
                        }
                        break;
                    }
                // Mode5_4 mirrors Mode5_3 left to right. Indices 0 and 1 are half-height panels in
                // the left column, and indices 2, 3, and 4 or more are third-height panels in the
                // right column.
                case PlotArrangementMode.Mode5_4:
                    {
                        if (index == 0)
                        {
                            Top = 0;
                            Left = parentWidth * (noOfPage - 1);
                            Width = (parentWidth / 2);
                            Height = (parentHeight / 2);
                        }
                        else if (index == 1)
                        {
                            Top = (parentHeight / 2);
                            Left = parentWidth * (noOfPage - 1);
                            Width = (parentWidth / 2);
                            Height = (parentHeight / 2);
                        }
                        else if (index == 2)
                        {
                            Top = 0;
                            Left = (parentWidth / 2) * (2 * noOfPage - 1);
                            Width = (parentWidth / 2);
                            Height = (parentHeight / 3);
                        }
                        else if (index == 3)
                        {
                            Top = (parentHeight / 3);
                            Left = (parentWidth / 2) * (2 * noOfPage - 1);
                            Width = (parentWidth / 2);
                            Height = (parentHeight / 3);
                        }
                        else
                        {
                            Top = (parentHeight / 3) * 2;
                            Left = (parentWidth / 2) * (2 * noOfPage - 1);
                            Width = (parentWidth / 2);
                            Height = (parentHeight / 3);
                        }
                        break;
                    }
            }
        }

 
        /// <summary>
        /// Sets the last page plot position.
        /// </summary>
        /// <param name="mode">The mode.</param>
        /// <param name="noOfPageLeft">The no of page left.</param>
        /// <param name="noOfPage">The no of page.</param>
        /// <param name="index">The index.</param>
        /// <param name="parentHeight">Height of the parent.</param>
        /// <param name="parentWidth">Width of the parent.</param>
        public void SetLastPagePlotPosition(PlotArrangementMode mode, int noOfPageLeft, int noOfPage, int index, double parentHeight, double parentWidth)
        {
            // Here "vertical" means the layout's first split is side-by-side columns. This decides
            // how the last page arranges its leftover panels. Modes not listed, including the
            // Four... variants with suffixes, SinglePlot and Child, keep the default of false and
            // get the horizontal arrangement.
            bool isVertical = false;

            // The mode reaches the rectangles below only through isVertical. So any two modes in
            // the same group give identical last-page layouts for the same count and index.
            switch (mode)
            {
                // These cases set false, which is the value isVertical already holds. Removing
                // them would not change any result.
                case PlotArrangementMode.Mode2_1:
                case PlotArrangementMode.Mode3_1:
                case PlotArrangementMode.Mode3_2:
                case PlotArrangementMode.Mode4_1:
                case PlotArrangementMode.Mode4_2:
                case PlotArrangementMode.Mode4_3:
                    {
                        isVertical = false;
                        break;
                    }
                // Each mode in this group has, in its paged layout, at least one panel spanning
                // the full parent height. The last page for these modes uses column-first
                // arrangements.
                case PlotArrangementMode.Mode2_2:
                case PlotArrangementMode.Mode3_3:
                case PlotArrangementMode.Mode3_4:
                case PlotArrangementMode.Mode4_4:
                case PlotArrangementMode.Mode4_5:
                    {
                        isVertical = true;
                        break;
                    }
            }

            // noOfPageLeft is the number of panels placed on the last page, not a page count. Only
            // 1, 2 and 3 are handled. Any other value leaves the position unchanged.
            switch (noOfPageLeft)
            {
                // A single leftover panel fills the whole last page, whatever the mode.
                case 1:
                    {
                        Top = 0;
                        // noOfPage gives the same page start w*(noOfPage-1) as in the paged
                        // SetPosition. index is not read in this case, so every index gets the
                        // same full-page rectangle.
                        Left = parentWidth * (noOfPage - 1);
                        Width = parentWidth;
                        Height = parentHeight;
                        break;
                    }
                // With two panels, the row form splits the page into top and bottom halves, and
                // the column form splits it into left and right halves. Any index other than 0
                // takes the second half.
                case 2:
                    {
                        if (!isVertical) //Horizontal
                        {
                            if (index == 0)
                            {
                                Top = 0;
                                Left = parentWidth * (noOfPage - 1);
                                Width = parentWidth;
                                Height = (parentHeight / 2);
                            }
                            else
                            {
                                Top = (parentHeight / 2);
                                Left = parentWidth * (noOfPage - 1);
                                Width = parentWidth;
                                Height = (parentHeight / 2);
                            }
                        }
                        else //Vertical
                        {
                            if (index == 0)
                            {
                                Top = 0;
                                Left = parentWidth * (noOfPage - 1);
                                Width = (parentWidth / 2);
                                Height = parentHeight;
                            }
                            else
                            {
                                Top = 0;
                                // This is the same value as (w/2)*(2n-1), the form used for three
                                // panels. With w=1000 on page 4, both give 3500.
                                Left = (parentWidth / 2) + parentWidth * (noOfPage - 1);
                                Width = (parentWidth / 2);
                                Height = parentHeight;
                            }
                        }
                        break;
                    }
                case 3:
                    {
                        // Horizontal: one full-width panel on top and two halves below. Vertical:
                        // one full-height panel on the left and two stacked halves on the right.
                        if (!isVertical) //Horizontal
                        {
                            // The row form gives the same rectangles as the paged Mode3_1 layout:
                            // index 0 across the top, index 1 bottom-left, and index 2 or more
                            // bottom-right.
                            if (index == 0)
                            {
                                Top = 0;
                                Left = parentWidth * (noOfPage - 1);
                                Width = parentWidth;
                                Height = (parentHeight / 2);
                            }
                            else if (index == 1)
                            {
                                Top = (parentHeight / 2);
                                Left = parentWidth * (noOfPage - 1);
                                Width = (parentWidth / 2);
                                Height = (parentHeight / 2);
                            }
                            else
                            {
                                Top = (parentHeight / 2);
                                Left = (parentWidth / 2) * (2 * noOfPage - 1);
                                Width = (parentWidth / 2);
                                Height = (parentHeight / 2);
                            }
                        }
                        else //Vertical
                        {
                            // The column form gives the same rectangles as the paged Mode3_3
                            // layout. With 1000x600 on page 2, as (Top, Left, Width, Height):
                            // index 0 is (0, 1000, 500, 600), index 1 is (0, 1500, 500, 300), and
                            // index 2 or more is (300, 1500, 500, 300).
                            if (index == 0)
                            {
                                Top = 0;
                                Left = parentWidth * (noOfPage - 1);
                                Width = (parentWidth / 2);
                                Height = parentHeight;
                            }
                            else if (index == 1)
                            {
                                Top = 0;
                                Left = (parentWidth / 2) * (2 * noOfPage - 1);
                                Width = (parentWidth / 2);
                                Height = (parentHeight / 2);
                            }
                            else
                            {
                                Top = (parentHeight / 2);
                                Left = (parentWidth / 2) * (2 * noOfPage - 1);
                                Width = (parentWidth / 2);
                                Height = (parentHeight / 2);
                            }
                        }
                        break;
                    }
            }
        }

        #region Methods
    
        /// <summary>
        /// Sets the position.
        /// </summary>
        /// <param name="mode">The mode.</param>
        /// <param name="index">The index.</param>
        /// <param name="parentHeight">Height of the parent.</param>
        /// <param name="parentWidth">Width of the parent.</param>
        public void SetPosition(PlotArrangementMode mode, int index, double parentHeight, double parentWidth)
        {
            // This is the single-view form with no page offset. Every Left is measured from 0,
            // which matches the paged overload with noOfPage 1. SinglePlot has no case here, so it
            // leaves the position unchanged.
            switch (mode)
            {
                // Mode1 also has no case in this overload, unlike the paged one, so a call with
                // Mode1 keeps the previous rectangle.
                case PlotArrangementMode.Mode_Manual_Cascade:
                    {
                        // This uses the same cascade as the paged overload: each index shifts the
                        // panel by 35 units.
                        Top = (parentHeight / 4) + 35 * index;
                        Left = (parentWidth / 4) + 35 * index;
                        Width = (parentWidth / 2);
                        Height = (parentHeight / 2);
                        break;
                    }
                // Each layout below is the paged one with every page-start term w*(n-1) reduced to
                // 0 and every (w/2)*(2n-1) reduced to w/2. With 1000x600, Mode2_1 gives (0, 0,
                // 1000, 300) for index 0 and (300, 0, 1000, 300) otherwise, as (Top, Left, Width,
                // Height).
                case PlotArrangementMode.Mode2_1:
                    {
                        if (index == 0)
                        {
                            Top = 0;
                            Left = 0;
                            Width = parentWidth;
                            Height = (parentHeight / 2);
                        }
                        else
                        {
                            Top = (parentHeight / 2);
                            Left = 0;
                            Width = parentWidth;
                            Height = (parentHeight / 2);
                        }
                        break;
                    }
                // With w=1000, index 0 sits at Left 0 and any other index at Left 500. Both panels
                // are 500 wide and full height.
                case PlotArrangementMode.Mode2_2:
                    {
                        if (index == 0)
                        {
                            Top = 0;
                            Left = 0;
                            Width = (parentWidth / 2);
                            Height = parentHeight;
                        }
                        else
                        {
                            Top = 0;
                            Left = parentWidth / 2;
                            Width = (parentWidth / 2);
                            Height = parentHeight;
                        }
                        break;
                    }
                // With 800x600, as (Top, Left, Width, Height): index 0 is (0, 0, 800, 300), index
                // 1 is (300, 0, 400, 300), and index 2 or more is (300, 400, 400, 300).
                case PlotArrangementMode.Mode3_1:
                    {
                        if (index == 0)
                        {
                            Top = 0;
                            Left = 0;
                            Width = parentWidth;
                            Height = (parentHeight / 2);
                        }
                        else if (index == 1)
                        {
                            Top = (parentHeight / 2);
                            Left = 0;
                            Width = (parentWidth / 2);
                            Height = (parentHeight / 2);
                        }
                        else
                        {
                            Top = (parentHeight / 2);
                            Left = (parentWidth / 2);
                            Width = (parentWidth / 2);
                            Height = (parentHeight / 2);
                        }
                        break;
                    }
                // Index 2 and every larger index share the full-width bottom row, so extra panels
                // sit on top of one another there.
                case PlotArrangementMode.Mode3_2:
                    {
                        if (index == 0)
                        {
                            Top = 0;
                            Left = 0;
                            Width = (parentWidth / 2);
                            Height = (parentHeight / 2);
                        }
                        else if (index == 1)
                        {
                            Top = 0;
                            Left = (parentWidth / 2);
                            Width = (parentWidth / 2);
                            Height = (parentHeight / 2);
                        }
                        else
                        {
                            Top = (parentHeight / 2);
                            Left = 0;
                            Width = parentWidth;
                            Height = (parentHeight / 2);
                        }
                        break;
                    }
                // With 800x600, the four cells have corners (0, 0), (0, 400), (300, 0) and (300,
                // 400) as (Top, Left), each 400x300. Index 3 and above all take the last cell.
                case PlotArrangementMode.Mode4_1:
                    {
                        if (index == 0)
                        {
                            Top = 0;
                            Left = 0;
                            Width = (parentWidth / 2);
                            Height = (parentHeight / 2);
                        }
                        else if (index == 1)
                        {
                            Top = 0;
                            Left = (parentWidth / 2);
                            Width = (parentWidth / 2);
                            Height = (parentHeight / 2);
                        }
                        else if (index == 2)
                        {
                            Top = (parentHeight / 2);
                            Left = 0;
                            Width = (parentWidth / 2);
                            Height = (parentHeight / 2);
                        }
                        else
                        {
                            Top = (parentHeight / 2);
                            Left = (parentWidth / 2);
                            Width = (parentWidth / 2);
                            Height = (parentHeight / 2);
                        }
                        break;
                    }
                // Index 0 takes the full-width top half. Indices 1, 2, and 3 or more fill the
                // bottom half in thirds from left to right.
                case PlotArrangementMode.Mode4_2:
                    {
                        if (index == 0)
                        {
                            Top = 0;
                            Left = 0;
                            Width = parentWidth;
                            Height = (parentHeight / 2);
                        }
                        else if (index == 1)
                        {
                            Top = (parentHeight / 2);
                            Left = 0;
                            Width = (parentWidth / 3);
                            Height = (parentHeight / 2);
                        }
                        else if (index == 2)
                        {
                            Top = (parentHeight / 2);
                            Left = (parentWidth / 3);
                            Width = (parentWidth / 3);
                            Height = (parentHeight / 2);
                        }
                        else
                        {
                            Top = (parentHeight / 2);
                            // Left for the third panel is 2w/3. With w=900 that is 600.
                            Left = (parentWidth / 3) * 2;
                            Width = (parentWidth / 3);
                            Height = (parentHeight / 2);
                        }
                        break;
                    }
                // These expressions have fewer parentheses than the other cases, but C# evaluates
                // w/3*2 left to right as (w/3)*2, so the values match those other cases.
                case PlotArrangementMode.Mode4_3:
                    {
                        if (index == 0)
                        {
                            Top = 0;
                            Left = 0;
                            Width = parentWidth / 3;
                            Height = (parentHeight / 2);
                        }
                        else if (index == 1)
                        {
                            Top = 0;
                            Left = parentWidth / 3;
                            Width = parentWidth / 3;
                            Height = (parentHeight / 2);
                        }
                        else if (index == 2)
                        {
                            Top = 0;
                            Left = parentWidth / 3 * 2;
                            Width = parentWidth / 3;
                            Height = (parentHeight / 2);
                        }
                        else
                        {
                            Top = parentHeight / 2;
                            Left = 0;
                            Width = parentWidth;
                            Height = (parentHeight / 2);
                        }
                        break;
                    }
                // With 1000x600, index 0 is 500x600 at the origin. Indices 1, 2, and 3 or more are
                // 500x200 at Left 500 with Tops 0, 200 and 400.
                case PlotArrangementMode.Mode4_4:
                    {
                        if (index == 0)
                        {
                            Top = 0;
                            Left = 0;
                            Width = (parentWidth / 2);
                            Height = parentHeight;
                        }
                        else if (index == 1)
                        {
                            Top = 0;
                            Left = (parentWidth / 2);
                            Width = (parentWidth / 2);
                            Height = (parentHeight / 3);
                        }
                        else if (index == 2)
                        {
                            Top = (parentHeight / 3);
                            Left = (parentWidth / 2);
                            Width = (parentWidth / 2);
                            Height = (parentHeight / 3);
                        }
                        else
                        {
                            Top = (parentHeight / 3) * 2;
                            Left = (parentWidth / 2);
                            Width = (parentWidth / 2);
                            Height = (parentHeight / 3);
                        }
                        break;
                    }
                // With 1000x600, indices 0 to 2 are 500x200 at Left 0 with Tops 0, 200 and 400.
                // Index 3 or more is 500x600 at Left 500.
                case PlotArrangementMode.Mode4_5:
                    {
                        if (index == 0)
                        {
                            Top = 0;
                            Left = 0;
                            Width = (parentWidth / 2);
                            Height = (parentHeight / 3);
                        }
                        else if (index == 1)
                        {
                            Top = (parentHeight / 3);
                            Left = 0;
                            Width = (parentWidth / 2);
                            Height = (parentHeight / 3);
                        }
                        else if (index == 2)
                        {
                            Top = (parentHeight / 3) * 2;
                            Left = 0;
                            Width = (parentWidth / 2);
                            Height = (parentHeight / 3);
                        }
                        else
                        {
                            Top = 0;
                            Left = (parentWidth / 2);
                            Width = (parentWidth / 2);
                            Height = parentHeight;
                        }
                        break;
                    }
                // Here this case comes after the four-panel modes, whereas the paged overload
                // lists it before them. Case order in a switch does not change which case runs.
                case PlotArrangementMode.Mode3_3:
                    {
                        if (index == 0)
                        {
                            Top = 0;
                            Left = 0;
                            Width = (parentWidth / 2);
                            Height = parentHeight;
                        }
                        else if (index == 1)
                        {
                            Top = 0;
                            Left = (parentWidth / 2);
                            Width = (parentWidth / 2);
                            Height = (parentHeight / 2);
                        }
                        else
                        {
                            Top = (parentHeight / 2);
                            Left = (parentWidth / 2);
                            Width = (parentWidth / 2);
                            Height = (parentHeight / 2);
                        }
                        break;
                    }
                // With 1000x600, indices 0 and 1 are 500x300 at Left 0 with Tops 0 and 300. Index
                // 2 or more is 500x600 at Left 500.
                case PlotArrangementMode.Mode3_4:
                    {
                        if (index == 0)
                        {
                            Top = 0;
                            Left = 0;
                            Width = (parentWidth / 2);
                            Height = (parentHeight / 2);
                        }
                        else if (index == 1)
                        {
                            Top = (parentHeight / 2);
                            Left = 0;
                            Width = (parentWidth / 2);
                            Height = (parentHeight / 2);
                        }
                        else
                        {
                            Top = 0;
                            Left = (parentWidth / 2);
                            Width = (parentWidth / 2);
                            Height = parentHeight;
                        }
                        break;
                    }
                // With 900x600, the top row's Lefts are 0, 300 and 600 (each 300x300), and the
                // bottom row's Lefts are 0 and 450 (each 450x300). Index 4 and above all share the
                // bottom-right cell.
                case PlotArrangementMode.Mode5_1:
                    {
                        if (index == 0)
                        {
                            Top = 0;
                            Left = 0;
                            Width = (parentWidth / 3);
                            Height = (parentHeight / 2);
                        }
                        else if (index == 1)
                        {
                            Top = 0;
                            Left = (parentWidth / 3);
                            Width = (parentWidth / 3);
                            Height = (parentHeight / 2);
                        }
                        else if (index == 2)
                        {
                            Top = 0;
                            Left = (parentWidth / 3) * 2;
                            Width = (parentWidth / 3);
                            Height = (parentHeight / 2);
                        }
                        else if (index == 3)
                        {
                            Top = (parentHeight / 2);
                            Left = 0;
                            Width = (parentWidth / 2);
                            Height = (parentHeight / 2);
                        }
                        else
                        {
                            Top = (parentHeight / 2);
                            Left = (parentWidth / 2);
                            Width = (parentWidth / 2);
                            Height = (parentHeight / 2);
                        }
                        break;
                    }
                // With 900x600, the top row is two 450x300 panels at Lefts 0 and 450. The bottom
                // row is three 300x300 panels at Lefts 0, 300 and 600.
                case PlotArrangementMode.Mode5_2:
                    {
                        if (index == 0)
                        {
                            Top = 0;
                            Left = 0;
                            Width = (parentWidth / 2);
                            Height = (parentHeight / 2);
                        }
                        else if (index == 1)
                        {
                            Top = 0;
                            Left = (parentWidth / 2);
                            Width = (parentWidth / 2);
                            Height = (parentHeight / 2);
                        }
                        else if (index == 2)
                        {
                            Top = (parentHeight / 2);
                            Left = 0;
                            Width = (parentWidth / 3);
                            Height = (parentHeight / 2);
                        }
                        else if (index == 3)
                        {
                            Top = (parentHeight / 2);
                            Left = (parentWidth / 3);
                            Width = (parentWidth / 3);
                            Height = (parentHeight / 2);
                        }
                        else
                        {
                            Top = (parentHeight / 2);
                            Left = (parentWidth / 3) * 2;
                            Width = (parentWidth / 3);
                            Height = (parentHeight / 2);
                        }
                        break;
                    }
                // With 1000x600, indices 0 to 2 are 500x200 at Left 0 with Tops 0, 200 and 400.
                // Indices 3, and 4 or more, are 500x300 at Left 500 with Tops 0 and 300.
                case PlotArrangementMode.Mode5_3:
                    {
                        if (index == 0)
                        {
                            Top = 0;
                            Left = 0;
                            Width = (parentWidth / 2);
                            Height = (parentHeight / 3);
                        }
                        else if (index == 1)
                        {
                            Top = (parentHeight / 3);
                            Left = 0;
                            Width = (parentWidth / 2);
                            Height = (parentHeight / 3);
                        }
                        else if (index == 2)
                        {
                            Top = (parentHeight / 3) * 2;
                            Left = 0;
                            Width = (parentWidth / 2);
                            Height = (parentHeight / 3);
                        }
                        else if (index == 3)
                        {
                            Top = 0;
                            Left = (parentWidth / 2);
                            Width = (parentWidth / 2);
                            Height = (parentHeight / 2);
                        }
                        else
                        {
                            Top = (parentHeight / 2);
                            Left = (parentWidth / 2);
                            Width = (parentWidth / 2);
                            Height = (parentHeight / 2);
                        }
                        break;
                    }
                // With 1000x600, indices 0 and 1 are 500x300 at Left 0 with Tops 0 and 300.
                // Indices 2, 3, and 4 or more are 500x200 at Left 500 with Tops 0, 200 and 400.
                case PlotArrangementMode.Mode5_4:
                    {
                        if (index == 0)
                        {
                            Top = 0;
                            Left = 0;
                            Width = (parentWidth / 2);
                            Height = (parentHeight / 2);
                        }
                        else if (index == 1)
                        {
                            Top = (parentHeight / 2);
                            Left = 0;
                            Width = (parentWidth / 2);
                            Height = (parentHeight / 2);
                        }
                        else if (index == 2)
                        {
                            Top = 0;
                            Left = (parentWidth / 2);
                            Width = (parentWidth / 2);
                            Height = (parentHeight / 3);
                        }
                        else if (index == 3)
                        {
                            Top = (parentHeight / 3);
                            Left = (parentWidth / 2);
                            Width = (parentWidth / 2);
                            Height = (parentHeight / 3);
                        }
                        else
                        {
                            Top = (parentHeight / 3) * 2;
                            Left = (parentWidth / 2);
                            Width = (parentWidth / 2);
                            Height = (parentHeight / 3);
                        }
                        break;
                    }
            }
        }
        #endregion
    }
}
