/*
 * Checks the sign-in gate. A page requested without a session goes to Login.aspx and returns after
 * sign-in. A wrong password stays on the login page with a message. A group without the right gets
 * 403 while comm gets the page.
 */
using System.Net;
using Xunit;

namespace BackOffice.Tests;

[Collection("site")]
public class SignInTests
{
    [Fact]
    public async Task PageWithoutSessionSendsToSignInAndBack()
    {
        var b = new Browser();
        // HttpClient follows the redirect, so Url holds the login page afterwards.
        await b.Get("/management/ObligationStatement.aspx");
        Assert.EndsWith("/Login.aspx", b.Url.AbsolutePath);
        // The post goes back to the login URL, whose return target brings the browser to the page
        // it first requested.
        await b.Post(new() { ["txtUserName"] = "comm", ["txtPassword"] = "secret", ["btnLogin"] = "Sign in" });
        Assert.Equal("/management/ObligationStatement.aspx", b.Url.AbsolutePath);
        Assert.Contains("Obligation Statement", b.Page);
    }

    [Fact]
    public async Task WrongPasswordIsRefused()
    {
        var b = new Browser();
        await b.Get("/Login.aspx");
        await b.Post(new() { ["txtUserName"] = "comm", ["txtPassword"] = "wrong", ["btnLogin"] = "Sign in" });
        Assert.EndsWith("/Login.aspx", b.Url.AbsolutePath);
        Assert.Contains("Wrong user name or password.", b.Page);
    }

    [Fact]
    public async Task GroupWithoutTheRightIsRefusedThePage()
    {
        var b = await Browser.SignedIn("clerk", "/management/ObligationStatement.aspx");
        Assert.Equal(HttpStatusCode.Forbidden, b.Response.StatusCode);
        var allowed = await Browser.SignedIn("comm", "/management/ObligationStatement.aspx");
        Assert.Equal(HttpStatusCode.OK, allowed.Response.StatusCode);
        Assert.Contains("Obligation Statement", allowed.Page);
    }
}
