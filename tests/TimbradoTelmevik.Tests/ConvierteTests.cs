/*
 * Checks that Timbrado.Convierte writes an amount in Spanish words with a "pesos NN/100" cents
 * suffix, and that it rejects amounts of one trillion or more with ArgumentException.
 */
using System;
using Xunit;

namespace TimbradoTelmevik.Tests
{
    public class ConvierteTests
    {
        [Fact]
        public void ImporteConCentavos()
        {
            Assert.Equal("un mil doscientos cincuenta  pesos 50/100", new Timbrado().Convierte(1250.50m));
        }

        /// <summary>
        /// Expected strings keep two spaces before "pesos". 100 must read "cien" but 101 "ciento
        /// uno", and 21 shortens to "veintiún" before both "mil" and "millones".
        /// </summary>
        [Theory]
        [InlineData("100", "cien  pesos 00/100")]
        [InlineData("101", "ciento uno  pesos 00/100")]
        [InlineData("21000", "veintiún mil  pesos 00/100")]
        [InlineData("21000000", "veintiún millones  pesos 00/100")]
        public void CienCientoYApocopes(string importe, string esperado)
        {
            Assert.Equal(esperado, new Timbrado().Convierte(decimal.Parse(importe)));
        }

        [Fact]
        public void BillonOMasSeRechaza()
        {
            Assert.Throws<ArgumentException>(() => new Timbrado().Convierte(1000000000000m));
        }
    }
}
