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
            // "10/12/2026" is read day first, as 10 December 2026.
            Assert.Equal(new DateTime(2026, 12, 10), Conversores.DataBr("10/12/2026"));
        }
    }
}
