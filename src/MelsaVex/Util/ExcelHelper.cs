using System;
using System.Data;
using System.IO;
using System.Web;
using NPOI.SS.UserModel;
using NPOI.SS.Util;
using NPOI.XSSF.UserModel;

namespace MelsaVex.Util
{
    /// <summary>
    /// Excel导出（NPOI，.xlsx）
    /// </summary>
    public static class ExcelHelper
    {
        /// <summary>
        /// 把DataTable按配置写成.xlsx并作为附件输出到当前响应
        /// </summary>
        public static void ExcelDownload(DataTable dt, ExcelConfig config)
        {
            IWorkbook book = new XSSFWorkbook();
            ISheet sheet = book.CreateSheet(string.IsNullOrEmpty(config.Title) ? "Sheet1" : config.Title);
            int columnCount = config.ColumnEntity.Count;
            int rowIndex = 0;
            // With no title the header row moves up to row 0, and the sheet is named "Sheet1".
            if (!string.IsNullOrEmpty(config.Title))
            {
                IRow titleRow = sheet.CreateRow(rowIndex++);
                titleRow.HeightInPoints = config.TitleHeight;
                titleRow.CreateCell(0).SetCellValue(config.Title);
                // Cells[0] is the cell just created.
                titleRow.Cells[0].CellStyle = CreateStyle(book, config.TitlePoint);
                if (columnCount > 1)
                {
                    // A merged region needs at least two cells, so one column skips the merge.
                    sheet.AddMergedRegion(new CellRangeAddress(0, 0, 0, columnCount - 1));
                }
            }
            IRow headRow = sheet.CreateRow(rowIndex++);
            ICellStyle headStyle = CreateStyle(book, config.HeadPoint);
            for (int i = 0; i < columnCount; i++)
            {
                ICell cell = headRow.CreateCell(i);
                cell.SetCellValue(config.ColumnEntity[i].ExcelColumn);
                cell.CellStyle = headStyle;
            }
            foreach (DataRow dr in dt.Rows)
            {
                IRow row = sheet.CreateRow(rowIndex++);
                for (int i = 0; i < columnCount; i++)
                {
                    // A configured column missing from the table writes an empty cell instead of
                    // throwing.
                    object value = dt.Columns.Contains(config.ColumnEntity[i].Column) ? dr[config.ColumnEntity[i].Column] : null;
                    // Every value is written as text, so numbers and dates are not numeric cells.
                    row.CreateCell(i).SetCellValue(value == null || value == DBNull.Value ? "" : value.ToString());
                }
            }
            for (int i = 0; i < columnCount; i++)
            {
                if (config.ColumnEntity[i].Width > 0)
                {
                    // Widths are in 1/256 of a character; for example, Width 15 gives 3840. NPOI
                    // rejects widths over 255 characters.
                    sheet.SetColumnWidth(i, config.ColumnEntity[i].Width * 256);
                }
                else if (config.IsAllSizeColumn)
                {
                    // 20 characters gives 5120 units. Without IsAllSizeColumn, Excel's default
                    // width is used.
                    sheet.SetColumnWidth(i, 20 * 256);
                }
            }
            byte[] bytes;
            using (MemoryStream ms = new MemoryStream())
            {
                // The workbook is built fully in memory before the response is touched, so a
                // failure leaves the page output as it was.
                book.Write(ms);
                bytes = ms.ToArray();
            }
            HttpResponse response = HttpContext.Current.Response;
            response.Clear();
            response.ContentType = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";
            // UrlEncode keeps non-ASCII names valid in the header, and spaces become "+".
            response.AddHeader("Content-Disposition", "attachment; filename=" + HttpUtility.UrlEncode(config.FileName ?? "export.xlsx"));
            response.BinaryWrite(bytes);
            response.Flush();
            //页面其余输出不再写入文件
            response.SuppressContent = true;
            // CompleteRequest ends the request without the ThreadAbortException that Response.End
            // raises.
            HttpContext.Current.ApplicationInstance.CompleteRequest();
        }

        private static ICellStyle CreateStyle(IWorkbook book, short point)
        {
            ICellStyle style = book.CreateCellStyle();
            style.Alignment = HorizontalAlignment.Center;
            IFont font = book.CreateFont();
            // 0 or a negative size falls back to 11 pt.
            font.FontHeightInPoints = point > 0 ? point : (short)11;
            font.IsBold = true;
            style.SetFont(font);
            return style;
        }
    }
}
