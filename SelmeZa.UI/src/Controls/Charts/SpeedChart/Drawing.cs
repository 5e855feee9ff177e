/*
 * Tracks two byte ranges for a speed graph: a full-screen range and a narrower zoom window that
 * follows the latest bytes. SetMaxFullScreenLimit sets both ranges, and UpdateZoomRange then moves
 * the zoom window from the first byte, last byte and average speed. Each zoom update ends by
 * clamping the window back inside the full-screen range. GetGraphLimits picks one range by mode,
 * and GetSizeUnit picks a display unit for a byte count.
 */
using SelmeZa.Common;

namespace SelmeZa.UI.Controls.Charts.SpeedChart
{
    public class Drawing
    {
        private const int SHOW_ZOOM_SCREEN_TIME = 30; //seconds
        private const int DEFAULT_GRAPH_SPEED = 214748364;
        
        public SpeedGraphMode Mode { get; set; }
        public SpeedGraphModeConfiguration FullScreenMode { get; }
        public SpeedGraphModeConfiguration ZoomScreenMode { get; }

        public Drawing()
        {
            FullScreenMode = new SpeedGraphModeConfiguration(false);
            ZoomScreenMode = new SpeedGraphModeConfiguration(true);
        }

        public void SetMaxFullScreenLimit(long rangeStart, long rangeEnd)
        {
            FullScreenMode.SetRange(rangeStart, rangeEnd);
            // The cast to long keeps 214748364 × 30 = 6,442,450,920 from overflowing int; the next
            // check cuts the window back if it would pass the full range's end.
            ZoomScreenMode.SetRange(rangeStart, rangeStart + (long)DEFAULT_GRAPH_SPEED * SHOW_ZOOM_SCREEN_TIME);
            
            if (ZoomScreenMode.RangeEnd > FullScreenMode.RangeEnd)
                ZoomScreenMode.SetRange(rangeStart, rangeEnd);
        }
        
        public SpeedGraphLimits GetGraphLimits(SpeedGraphMode mode)
        {
            return mode == SpeedGraphMode.FullScreen 
                ? FullScreenMode.GetGraphLimits() 
                : ZoomScreenMode.GetGraphLimits();
        }
        
        public void UpdateZoomRange(long firstByte, long lastByte, double averageSpeed)
        {
            // The speed is truncated before scaling, so 2.7 gives 2 × 1,000,000 × 30 = 60,000,000
            // bytes.
            long shiftAmount = (long)averageSpeed * 1000000 * SHOW_ZOOM_SCREEN_TIME;
            
            if(firstByte > ZoomScreenMode.RangeStart)
                ZoomScreenMode.SetRange(firstByte, firstByte + shiftAmount);
            
            long shift = lastByte - ZoomScreenMode.RangeEnd;

            // An empty window gets a fresh width of shiftAmount, zero or negative speed keeps the
            // current width, and a positive shift means lastByte has passed the window's end.
            if (ZoomScreenMode.RangeCount == 0)
            {
                SetZoomRange(firstByte, firstByte + shiftAmount);
            }
            else if (averageSpeed <= 0)
            {
                SetZoomRange(firstByte, firstByte + ZoomScreenMode.RangeCount);
            }
            else if (shift > 0)
            {
                AdjustZoomRangeForPositiveShift(firstByte, lastByte, shift);
            }
            else
            {
                SetZoomRange(firstByte, ZoomScreenMode.RangeEnd);
            }

            EnsureZoomRangeWithinFullScreenRange(firstByte, lastByte);
        }

        private void SetZoomRange(long start, long end)
        {
            ZoomScreenMode.SetRange(start, end);
        }

        private void AdjustZoomRangeForPositiveShift(long firstByte, long lastByte, long shift)
        {
            // The threshold uses integer division, so a count of 60,000,000 gives 200,000; larger
            // shifts move the start by shift/1.2, smaller ones by shift × 1.2.
            if (shift > ZoomScreenMode.RangeCount / SHOW_ZOOM_SCREEN_TIME * 100 / 1000)
            {
                SetZoomRange(firstByte + (long)(shift / 1.2), lastByte);
            }
            else
            {
                SetZoomRange(firstByte + (long)(shift * 1.2), lastByte);
            }
        }
        
        private void EnsureZoomRangeWithinFullScreenRange(long firstByte, long lastByte)
        {
            if (ZoomScreenMode.RangeStart < FullScreenMode.RangeStart)
            {
                SetZoomRange(FullScreenMode.RangeStart, ZoomScreenMode.RangeEnd);
            }
            
            
            // This runs after the start clamp and before the end clamp, so an empty or inverted
            // window falls back to firstByte..lastByte and the end limit is still applied last.
            if (ZoomScreenMode.RangeCount <= 0)
            {
                SetZoomRange(firstByte, lastByte);
            }

            if (ZoomScreenMode.RangeEnd > FullScreenMode.RangeEnd)
            {
                SetZoomRange(ZoomScreenMode.RangeStart, FullScreenMode.RangeEnd);
            }
        }
        
        public static SizeUnit GetSizeUnit(long capacityBytes)
        {
            // TB and GB need only exceed one SizeHelper unit, but MB and KB need more than twice
            // theirs, so a count between one and two SizeHelper.MB reports KB.
            return capacityBytes > SizeHelper.TB
                ? SizeUnit.TB
                : capacityBytes > SizeHelper.GB
                    ? SizeUnit.GB
                    : capacityBytes > 2 * SizeHelper.MB
                        ? SizeUnit.MB
                        : capacityBytes > 2 * SizeHelper.KB
                            ? SizeUnit.KB
                            : SizeUnit.B;

        }
    }
}
