/*
 * Builds a fixed list of sixteen columns in its constructor, each with a name and an image path.
 * Unlike ColumnsListModel it makes no network request and sets no other ColumnItem property, so
 * the tile flag stays false and the other strings stay empty.
 */
using System.Collections.ObjectModel;
using System.Windows.Controls;

namespace BRIVITRO.Data
{
    public class ColumnListModel : ObservableCollection<ColumnItem>
    {
        public ColumnListModel()
        {
            // Each image path uses the column name as its file name under images/column, so a new
            // entry needs a matching image there. base.Add runs inside the constructor, before any
            // view can subscribe to collection changes.
            base.Add(new ColumnItem() { Name = "24小时", ImageUrl = "images/column/24小时.png" });
            base.Add(new ColumnItem() { Name = "asia--today", ImageUrl = "images/column/asia--today.png" });
            base.Add(new ColumnItem() { Name = "china-24", ImageUrl = "images/column/china-24.png" });
            base.Add(new ColumnItem() { Name = "learn-chinese", ImageUrl = "images/column/learn-chinese.png" });
            base.Add(new ColumnItem() { Name = "sports-scene", ImageUrl = "images/column/sports-scene.png" });
            base.Add(new ColumnItem() { Name = "百家讲坛", ImageUrl = "images/column/百家讲坛.png" });
            base.Add(new ColumnItem() { Name = "第十放映室", ImageUrl = "images/column/第十放映室.png" });
            base.Add(new ColumnItem() { Name = "第一时间", ImageUrl = "images/column/第一时间.png" });
            base.Add(new ColumnItem() { Name = "东方时空", ImageUrl = "images/column/东方时空.png" });
            base.Add(new ColumnItem() { Name = "动物世界", ImageUrl = "images/column/动物世界.png" });
            base.Add(new ColumnItem() { Name = "读书", ImageUrl = "images/column/读书.png" });
            base.Add(new ColumnItem() { Name = "对话", ImageUrl = "images/column/对话.png" });
            base.Add(new ColumnItem() { Name = "非常6+1", ImageUrl = "images/column/非常6+1.png" });
            base.Add(new ColumnItem() { Name = "海峡两岸", ImageUrl = "images/column/海峡两岸.png" });
            base.Add(new ColumnItem() { Name = "焦点访谈", ImageUrl = "images/column/焦点访谈.png" });
            base.Add(new ColumnItem() { Name = "今日说法", ImageUrl = "images/column/今日说法.png" });

        }
    }
}
