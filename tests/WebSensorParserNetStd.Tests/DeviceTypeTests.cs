/*
 * Checks the device-kind classes directly with kind numbers: which kinds each family's
 * CheckDeviceIsSupported accepts, the kind name its ParseException reports, and which quantities,
 * binary inputs and channels a kind is expected to have.
 */
using WebSensorParser.Verifiers;
using Xunit;

namespace WebSensorParserNetStd.Tests
{
	public class DeviceTypeTests
	{
		[Fact]
		public void TxxxxDiagAcceptsOnlyTDevicesWithoutRelays()
		{
			new TxxxxDiag(4145).CheckDeviceIsSupported();
			// 4658 is an H kind (skH3531) and is refused by TxxxxDiag, while a number it does not
			// know, such as 1, is named skUnknown.
			Assert.Equal("Txxxx device expected but kind is (skH3531)",
				Assert.Throws<ParseException>(() => new TxxxxDiag(4658).CheckDeviceIsSupported()).Message);
			Assert.Equal("Txxxx device expected but kind is (skUnknown)",
				Assert.Throws<ParseException>(() => new TxxxxDiag(1).CheckDeviceIsSupported()).Message);
		}

		[Fact]
		public void TxHxDiagsAnswerFromTheDeviceQuantities()
		{
			Assert.True(new TxxxxDiag(4146).HasQuantity(TxHxDiag.QuantityEnum.Pressure));
			Assert.False(new TxxxxDiag(4145).HasQuantity(TxHxDiag.QuantityEnum.Pressure));
			// 4145 passes TxxxxDiag above but is refused by TxxxxCO2Diag.
			Assert.Throws<ParseException>(() => new TxxxxCO2Diag(4145).CheckDeviceIsSupported());
			Assert.True(new HxxxxDiag(4658).HasBinInputs);
			Assert.False(new HxxxxDiag(4631).HasBinInputs);
		}

		[Fact]
		public void PDiagsKnowChannelsAndKinds()
		{
			Assert.True(new P85xxDiag(4353).HasChannel(4));
			Assert.False(new P85xxDiag(4353).HasChannel(5));
			new P2520Diag(4357).CheckDeviceIsSupported();
			Assert.Throws<ParseException>(() => new P2520Diag(4352).CheckDeviceIsSupported());
		}
	}
}
