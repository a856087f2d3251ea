using System;
using System.Linq;
using System.Xml.Linq;
using Ixvazo;
using Xunit;

namespace Security.Tests
{
	public class SeSoapTests
	{
		private const string Soap11 = "http://schemas.xmlsoap.org/soap/envelope/";
		private const string Soap12 = "http://www.w3.org/2003/05/soap-envelope";

		/// <summary>
		/// A calculator service: Divide(a, b) answers DivideResult, or a fault of the request's SOAP
		/// version when b is 0.
		/// </summary>
		private static LoopbackHttpServer StartService()
		{
			return new LoopbackHttpServer(context =>
			{
				XDocument request = XDocument.Parse(LoopbackHttpServer.ReadBody(context.Request));
				XNamespace env = request.Root.Name.Namespace;
				XElement call = request.Root.Element(env + "Body").Elements().Single();
				int a = int.Parse(call.Elements().Single(e => e.Name.LocalName == "a").Value);
				int b = int.Parse(call.Elements().Single(e => e.Name.LocalName == "b").Value);
				string action = env == Soap11 ? context.Request.Headers["SOAPAction"] : context.Request.ContentType;
				XElement answer;
				if (b != 0)
				{
					answer = new XElement(call.Name.Namespace + (call.Name.LocalName + "Response"), new XElement("DivideResult", a / b), new XElement("action", action));
				}
				else if (env == Soap11)
				{
					answer = new XElement(env + "Fault", new XElement("faultcode", "soap:Client"), new XElement("faultstring", "Division by zero"));
				}
				else
				{
					answer = new XElement(env + "Fault", new XElement(env + "Code", new XElement(env + "Value", "env:Sender")), new XElement(env + "Reason", new XElement(env + "Text", "Division by zero")));
				}
				XDocument response = new XDocument(new XElement(env + "Envelope", new XAttribute(XNamespace.Xmlns + "soap", env.NamespaceName), new XElement(env + "Body", answer)));
				LoopbackHttpServer.Reply(context, b != 0 ? 200 : 500, env == Soap11 ? "text/xml; charset=utf-8" : "application/soap+xml; charset=utf-8", response.ToString());
			});
		}

		private static SE Call(LoopbackHttpServer server, int a, int b)
		{
			SE soap = new SE();
			soap.SetUrl(server.Url("/calc"));
			soap.SetMethodName("Divide");
			soap.SetEncoding("urn:calc");
			soap.AddParameter("a", a.ToString());
			soap.AddParameter("b", b.ToString());
			return soap;
		}

		[Fact]
		public void Soap11CallReturnsTheResult()
		{
			using (LoopbackHttpServer server = StartService())
			using (SE soap = Call(server, 84, 2))
			{
				soap.RefreshLocalPath();
				Assert.Equal("DivideResult", soap.GetParameterName(0));
				Assert.Equal("42", soap.GetParameterValue(0));
				Assert.Equal("urn:calc#Divide", soap.GetParameterValue(1));
			}
		}

		[Fact]
		public void Soap11FaultComesBackAsTheError()
		{
			using (LoopbackHttpServer server = StartService())
			using (SE soap = Call(server, 1, 0))
			{
				CryptoException error = Assert.Throws<CryptoException>(() => soap.RefreshLocalPath());
				Assert.Equal(SoapClientCall.ErrorSoapFault, error.GetErrorCode());
				Assert.Equal("soap:Client", soap.GetFaultCode());
				Assert.Equal("Division by zero", soap.GetFaultString());
			}
		}

		[Fact]
		public void Soap12CallAndFault()
		{
			using (LoopbackHttpServer server = StartService())
			{
				using (SE soap = Call(server, 9, 3))
				{
					soap.LookupValue("SoapVersion=1");
					soap.RefreshLocalPath();
					Assert.Equal("3", soap.GetParameterValue(0));
					Assert.Equal("application/soap+xml; action=\"urn:calc#Divide\";charset=UTF-8", soap.GetParameterValue(1));
				}
				using (SE soap = Call(server, 9, 0))
				{
					soap.LookupValue("SoapVersion=1");
					CryptoException error = Assert.Throws<CryptoException>(() => soap.RefreshLocalPath());
					Assert.Equal(SoapClientCall.ErrorSoapFault, error.GetErrorCode());
					Assert.Equal("env:Sender", soap.GetFaultCode());
					Assert.Equal("Division by zero", soap.GetFaultString());
				}
			}
		}

		[Fact]
		public void ClonedParameterKeepsItsOwnValue()
		{
			SoapParameter parameter = new SoapParameter("a", "84");
			SoapParameter copy = (SoapParameter)parameter.Clone();
			copy.SetValue("9");
			Assert.Equal("84", parameter.GetValue());
			Assert.Equal("9", copy.GetValue());
		}
	}
}
