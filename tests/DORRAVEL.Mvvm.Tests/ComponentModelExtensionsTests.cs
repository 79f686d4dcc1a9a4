/*
 * Tests that IsFor matches every name when the property name is null or empty (all properties
 * changed), and otherwise only the exact name.
 */
using System.ComponentModel;
using Xunit;

namespace DORRAVEL.Mvvm.Tests
{
    public class ComponentModelExtensionsTests
    {
        [Fact]
        public void IsForMatchesTheNamedPropertyOrAll()
        {
            Assert.True(new PropertyChangedEventArgs(null).IsFor("Result"));
            Assert.True(new PropertyChangedEventArgs(string.Empty).IsFor("Result"));
            Assert.True(new PropertyChangedEventArgs("Result").IsFor("Result"));
            Assert.False(new PropertyChangedEventArgs("Status").IsFor("Result"));
        }
    }
}
