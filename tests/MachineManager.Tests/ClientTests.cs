/*
 * Checks that Client.PrepareRequest names the resource by the model type in dashed lowercase, adds
 * "/action" only for a non-empty action, and keeps the given method.
 */
using MachineManager.Models.Base;
using MachineManager.RestWrapper;
using RestSharp;
using Xunit;

namespace MachineManager.Tests
{
    public class ClientTests
    {
        [Fact]
        public void PrepareRequestPathIsTheDashedTypeNameAndTheAction()
        {
            var client = new Client();

            Assert.Equal("machine-images/index", client.PrepareRequest<MachineImages>("index").Resource);
            var bare = client.PrepareRequest<Users>(string.Empty, Method.POST);
            Assert.Equal("users", bare.Resource);
            Assert.Equal(Method.POST, bare.Method);
        }
    }
}
