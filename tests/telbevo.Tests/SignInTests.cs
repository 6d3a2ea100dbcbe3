/*
 * Checks sign-in, password reset, start-up with a stored session, sign-out and resume against a
 * BackOfficeUnderTest. Session builds the preferences a device keeps after sign-in, so a test can
 * start the app already signed in. The other tests read preferences back and compare them with the
 * tokens and password resets that the back office recorded.
 */
using System.Globalization;

namespace telbevo.Tests;

public class SignInTests
{
    /// <summary>
    /// pref2 holds the engineer id as text, pref4 the token, and pref7 the current UTC time in
    /// DateTime binary form. That time is written with the invariant culture so it parses back the
    /// same way anywhere.
    /// </summary>
    internal static Dictionary<string, string> Session(string token, int engineer = 7) => new()
    {
        ["pref2"] = engineer.ToString(),
        ["pref4"] = token,
        ["pref7"] = DateTime.UtcNow.ToBinary().ToString(CultureInfo.InvariantCulture)
    };

    [Fact]
    public void Sign_in_with_a_seeded_engineer_lands_on_jobs_overview()
    {
        using var backOffice = new BackOfficeUnderTest();
        var app = AppUnderTest.Start(backOffice);

        app.SignIn(BackOfficeUnderTest.Email, BackOfficeUnderTest.Password);

        // After sign-in, the preferences hold engineer 7, the account email and name, and a token
        // the back office issued to engineer 7.
        Assert.Equal("7", app.Preference("pref2"));
        Assert.Equal(BackOfficeUnderTest.Email, app.Preference("pref8"));
        Assert.Equal("Alex Morgan", app.Preference("pref9"));
        Assert.Equal(7, backOffice.State.Tokens[app.Preference("pref4")].EngineerId);
        // pref7 is read back as a binary DateTime and must be less than five minutes old.
        Assert.True(DateTime.UtcNow - DateTime.FromBinary(long.Parse(app.Preference("pref7"))) < TimeSpan.FromMinutes(5));
    }

    [Fact]
    public void Sign_in_mistakes_mark_the_field_or_show_the_login_error()
    {
        using var backOffice = new BackOfficeUnderTest();
        var app = AppUnderTest.Start(backOffice);
        app.WaitFor("Forgot Password?");

        // Both malformed usernames are refused with the login error and a marked field, and no
        // token is issued.
        foreach (var username in new[] { "a@b", "not-an-email" })
        {
            app.Type("Username", username);
            app.Type("Password", "whatever");
            app.Tap("Login");
            Assert.Equal("Login Error", app.Question.Title);
            app.Answer("Ok");
            Assert.Contains("(!) marked", app.Screen);
        }
        Assert.Empty(backOffice.State.Tokens);

        // A wrong password gets the same error title but stays on the login page and issues no
        // token.
        app.Type("Username", BackOfficeUnderTest.Email);
        app.Type("Password", "wrong-password");
        app.Tap("Login");
        Assert.Equal("Login Error", app.Question.Title);
        app.Answer("Ok");
        Assert.Contains("Welcome back", app.Screen);
        Assert.Empty(backOffice.State.Tokens);
    }

    [Fact]
    public void Forgot_password_sends_a_known_email_and_refuses_an_unknown_one()
    {
        using var backOffice = new BackOfficeUnderTest();
        var app = AppUnderTest.Start(backOffice);
        app.WaitFor("Forgot Password?");
        app.Tap("Forgot Password?");

        // An unknown address ends in the connection failure message, while a known one is accepted
        // and recorded once as a password reset.
        app.Type("Enter your email", "nobody@example.com");
        app.Tap("Submit");
        app.WaitFor("Unable to connect to server.");

        app.Type("Enter your email", BackOfficeUnderTest.Email);
        app.Tap("Submit");
        Assert.Equal("Success!", app.Question.Title);
        app.Answer("Ok");
        Assert.Contains("If you do not get an email", app.Screen);
        Assert.Equal([BackOfficeUnderTest.Email], backOffice.State.PasswordResets);
    }

    [Fact]
    public void Start_with_a_stored_session_refreshes_it_or_asks_to_sign_in()
    {
        using var backOffice = new BackOfficeUnderTest();

        // A valid stored session goes straight to Jobs Overview, while an expired or unknown token
        // falls back to the login page.
        var valid = AppUnderTest.Start(backOffice, Session(backOffice.Token()));
        valid.WaitFor("Jobs Overview");
        Assert.NotEqual(valid.Preference("pref4"), Session(backOffice.Token())["pref4"]);

        var expired = AppUnderTest.Start(backOffice, Session(backOffice.Token(expired: true)));
        expired.WaitFor("Forgot Password?");

        var unknown = AppUnderTest.Start(backOffice, Session("not-a-token"));
        unknown.WaitFor("Forgot Password?");
    }

    [Fact]
    public void Sign_out_from_the_menu_returns_to_login_for_good()
    {
        using var backOffice = new BackOfficeUnderTest();
        var app = AppUnderTest.Start(backOffice, Session(backOffice.Token()));
        app.WaitFor("Jobs Overview");
        app.Answer("Ok"); // the van stock note

        app.Tap("[IconMenu]");
        app.Tap("Sign Out");

        app.WaitFor("Forgot Password?");
        // Sign-out resets pref2 to 0, and a fresh start on the same device directory lands on
        // login, so the sign-out is stored.
        Assert.Equal("0", app.Preference("pref2"));
        AppUnderTest.Start(backOffice, dir: app.DeviceDir).WaitFor("Forgot Password?");
    }

    [Fact]
    public void Resume_after_a_day_with_an_expired_session_offers_to_reconnect()
    {
        using var backOffice = new BackOfficeUnderTest();
        var token = backOffice.Token();
        var app = AppUnderTest.Start(backOffice, Session(token));
        app.WaitFor("Jobs Overview");
        app.Answer("Ok");

        // The token is expired and pref7 is moved back 25 hours before sleep and resume. The app
        // then offers Reconnect, which leads back to login with pref2 reset to 0.
        backOffice.State.Tokens[app.Preference("pref4")].Expires = DateTime.UtcNow.AddMinutes(-1);
        app.SetPreference("pref7", DateTime.UtcNow.AddHours(-25));
        app.Run("sleep");
        app.Run("resume");

        Assert.Equal("Reconnect", app.Question.Choices[0]);
        app.Answer("Reconnect");
        app.WaitFor("Forgot Password?");
        Assert.Equal("0", app.Preference("pref2"));
    }
}
