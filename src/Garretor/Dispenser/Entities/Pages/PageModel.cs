namespace Garretor.Dispenser.Entities.Pages
{
    /// <summary>
    /// 分页信息
    /// </summary>
    public class PageModel
    {
        /// <summary>
        /// 当前页，从1开始。
        /// </summary>
        public int PageIndex { get; set; } = 1;

        public int PageSize { get; set; } = 20;

        public long DataTotalCount { get; set; }

        /// <summary>
        /// 总页数，无数据时为1。
        /// </summary>
        public int PageCount => DataTotalCount <= 0 ? 1 : (int)((DataTotalCount + PageSize - 1) / PageSize);

        /// <summary>
        /// 当前页之前的记录数。
        /// </summary>
        public int PreviousCount => (PageIndex - 1) * PageSize;
    }
}
