using System.Data;
using System.Text;
using BelteLor.Classes;
using BelteLor.Models;

namespace BelteLor.Tests;

public class CoreRulesTests
{
    private static string Jwt(string payloadJson)
    {
        static string B64(string s) => Convert.ToBase64String(Encoding.UTF8.GetBytes(s)).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        return $"{B64("{\"alg\":\"HS256\"}")}.{B64(payloadJson)}.sig";
    }

    [Fact]
    public void JwtTokenHelper_ReadsExpClaim_AndRejectsTokensWithoutIt()
    {
        Assert.Equal(DateTimeOffset.FromUnixTimeSeconds(1893456000), JwtTokenHelper.GetExpiration(Jwt("{\"sub\":\"a\",\"exp\":1893456000}")));
        Assert.Null(JwtTokenHelper.GetExpiration(Jwt("{\"sub\":\"a\"}")));
        Assert.Null(JwtTokenHelper.GetExpiration("not-a-token"));
    }
}
