/*
 * Checks the demo data in both modes: the full set of rows, sub rows, items and links, and the
 * minimal set with one item per list and no links. AllRows flattens the row tree depth-first, each
 * row before its sub rows, so ids can be checked for uniqueness across every level.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WPFDev1;
using Xunit;

namespace MelriLia.GTP.Tests
{
    public class DemoDataHandlerTests
    {
        static IEnumerable<DemoDataRow> AllRows(IEnumerable<DemoDataRow> rows)
        {
            return rows.SelectMany(r => new[] { r }.Concat(AllRows(r.SubNodes)));
        }

        [Fact]
        public void FullDataFillsAllRowsButTheFifthAndLinksRealTasks()
        {
            var data = new DemoDataHandler(false);

            Assert.Equal(6, data.Rows.Count);
            Assert.All(data.Rows, r => Assert.Equal(6, r.SubNodes.Count));
            Assert.All(data.Rows.SelectMany(r => r.SubNodes), r => Assert.Empty(r.SubNodes));
            foreach (var rows in new[] { data.Rows }.Concat(data.Rows.Select(r => r.SubNodes)))
            {
                // Each list of six rows, the top level and every sub list alike, has five items
                // per row except the empty fifth row. The first row's sub columns step by 5.
                Assert.Equal(new[] { 5, 5, 5, 5, 0, 5 }, rows.Select(r => r.Items.Count));
                Assert.Equal(new[] { 0d, 5, 10, 15, 20 }, rows[0].Items.Select(i => i.SubColumn));
                Assert.All(rows.SelectMany(r => r.Items), i => Assert.True(i.Start < i.Stop));
            }

            var ids = AllRows(data.Rows).SelectMany(r => r.Items).Select(i => i.Id).ToList();
            Assert.Equal(ids.Count, ids.Distinct().Count());
            Assert.Equal(4, data.Relations.Count);
            // Each of the four links joins two different items that exist.
            Assert.All(data.Relations, l => { Assert.Contains(l.Start, ids); Assert.Contains(l.Stop, ids); Assert.NotEqual(l.Start, l.Stop); });
        }

        [Fact]
        public void MinimalDataHasOneTaskPerListAndNoLinks()
        {
            var data = new DemoDataHandler(true);

            Assert.Equal(6, data.Rows.Count);
            foreach (var rows in new[] { data.Rows }.Concat(data.Rows.Select(r => r.SubNodes)))
                Assert.Equal(new[] { 1, 0, 0, 0, 0, 0 }, rows.Select(r => r.Items.Count));
            Assert.Empty(data.Relations);
            Assert.Equal(2, data.SingleItems.Count);
        }
    }
}
