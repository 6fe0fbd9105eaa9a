using System;
using CamadaDados;
using Xunit;

namespace FenviZa.Tests
{
    public class ConversoresTests
    {
        [Fact]
        public void DataBrReadsDayFirst()
        {
            Assert.Equal(new DateTime(2026, 12, 10), Conversores.DataBr("10/12/2026"));
        }

        // A 20-digit number padded with blanks, as read from a fixed-width column.
        [Fact]
        public void NrCNJFormataONumeroComBrancos()
        {
            Assert.Equal("0001234-56.2023.8.26.0100", Conversores.NrCNJ(" 00012345620238260100 "));
        }
    }
}
