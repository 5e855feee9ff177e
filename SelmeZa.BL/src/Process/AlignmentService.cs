/*
 * Computes how many bytes are needed to move an offset forward to the next sector boundary of a
 * data source that reports a positive sector size; any other source yields zero.
 */
using SelmeZa.Common.Entities;
using SelmeZa.Common.Interfaces.DataSource;

namespace SelmeZa.BL.Process;

public class AlignmentService
{
    #region Constants

    private const int MIN_ALIGNMENT_SECTOR_SIZE = 4096;

    #endregion


    #region Public methods

    public int CalculateAlignment(IDataSource<NameId> dataSource, long byteOffset)
    {
        int alignment = 0;

        if (dataSource is IWithSectorSize withSectorSize && withSectorSize.SectorSize > 0)
        {
            int sectorSize = withSectorSize.SectorSize;
            // Sector sizes that are multiples of 512 but below 4096 are raised to 4096, so a
            // 512-byte sector with offset 5000 gives remainder 904 and result 3192; other sizes,
            // such as 520, are used as they are.
            if (sectorSize % 512 == 0 && sectorSize < MIN_ALIGNMENT_SECTOR_SIZE)
            {
                sectorSize = MIN_ALIGNMENT_SECTOR_SIZE;
            }

            long remainder = byteOffset % sectorSize;
            if (remainder != 0)
            {
                alignment = (int)(sectorSize - remainder);
            }
        }

        return alignment;
    }

    #endregion
}
