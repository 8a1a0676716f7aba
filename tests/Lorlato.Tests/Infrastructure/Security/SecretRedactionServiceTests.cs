using Lorlato.Infrastructure.Security;
using Xunit;

namespace Lorlato.Tests.Infrastructure.Security;

public class SecretRedactionServiceTests
{
    private readonly SecretRedactionService _redactor = new();

    [Theory]
    [InlineData("key sk-proj-abcdefghijklmnop1234 used", "key *** used")]
    [InlineData("Authorization: Bearer eyJhbGciOi.payload.sig", "Authorization: Bearer ***")]
    [InlineData("Host=db;Username=app;Password=\"p;w\";Port=5432", "Host=db;Username=app;Password=***;Port=5432")]
    [InlineData("Server=x;pwd=hunter2", "Server=x;pwd=***")]
    [InlineData("OPENAI_API_KEY=abcd1234efgh", "OPENAI_API_KEY=***")]
    [InlineData("{\"client_secret\": \"s3cr3tvalue\"}", "{\"client_secret\": \"***\"}")]
    [InlineData("git push https://me:tok3n@git.example/repo.git", "git push https://me:***@git.example/repo.git")]
    [InlineData("a\n-----BEGIN RSA PRIVATE KEY-----\nMIIE\nabc\n-----END RSA PRIVATE KEY-----\nb", "a\n-----BEGIN RSA PRIVATE KEY-----***-----END RSA PRIVATE KEY-----\nb")]
    public void Secrets_are_masked_and_the_text_around_them_kept(string input, string expected)
    {
        Assert.True(_redactor.ContainsSecrets(input));
        Assert.Equal(expected, _redactor.Redact(input));
        Assert.False(_redactor.ContainsSecrets(expected));
    }

    [Fact]
    public void Text_without_secrets_is_left_unchanged()
    {
        const string text = "The password field is empty; see token.cs line 4 and https://example.org/a:b";

        Assert.False(_redactor.ContainsSecrets(text));
        Assert.Equal(text, _redactor.Redact(text));
    }
}
