/*
 * Tests three pieces without starting the scene: how a question is formatted and its four random
 * answers, the layout of the password hash, and the HTTP cache's URI comparison and per-URI lock
 * object.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using BestHTTP.Caching;
using Xunit;

public class PieceTests
{
    [Fact]
    public void CreateQuestionShowsSymbolsAsSpritesAndOffersFourAnswersAroundTheResult()
    {
        // The fields of o are split on '|': a to e become sprites 0 to 4 in one colour, f becomes
        // sprite 5 in grey, and 7 and x stay as they are.
        var question = new Question { o = "7|a|b|c|d|e|f|x", r = 10 };
        question.CreateQuestion();

        Assert.Equal("7 <sprite=0 color=#6BF6E6FF> <sprite=1 color=#6BF6E6FF> <sprite=2 color=#6BF6E6FF> "
            + "<sprite=3 color=#6BF6E6FF> <sprite=4 color=#6BF6E6FF> <sprite=5 color=#9C9C9CFF> x", question.question);
        // The answers are random, so fifty rounds check that they stay distinct, include the
        // result 10 and fall between 7 and 12.
        for (int i = 0; i < 50; i++)
        {
            question.CreateQuestion();
            Assert.Equal(4, question.answers.Distinct().Count());
            Assert.Contains(10, question.answers);
            Assert.All(question.answers, answer => Assert.InRange(answer, 7, 12));
        }
    }

    [Fact]
    public void HashCarriesIterationsSaltAndPbkdf2OfThePassword()
    {
        // The leading '$' makes the first part empty. The Base64 part holds 36 bytes, a 16-byte
        // salt then 20 PBKDF2-SHA1 bytes, and the salt is random, so two hashes differ.
        string[] parts = I_RegisterLogin.Hash("secret1", 1000).Split('$');

        Assert.Equal(new[] { "", "MYHASH", "V1", "1000" }, parts.Take(4));
        byte[] bytes = Convert.FromBase64String(parts[4]);
        Assert.Equal(36, bytes.Length);
        byte[] expected = Rfc2898DeriveBytes.Pbkdf2("secret1", bytes[..16], 1000, HashAlgorithmName.SHA1, 20);
        Assert.Equal(expected, bytes[16..]);
        Assert.NotEqual(parts[4], I_RegisterLogin.Hash("secret1", 1000).Split('$')[4]);
    }

    [Fact]
    public void CachePiecesCompareUrisAndHandOutOneLockPerUri()
    {
        var comparer = new UriComparer();
        // The fragment is ignored, but the path comparison is case-sensitive.
        Assert.True(comparer.Equals(new Uri("http://host/a?b=1#top"), new Uri("http://host/a?b=1")));
        Assert.False(comparer.Equals(new Uri("http://host/a"), new Uri("http://host/A")));

        var uri = new Uri("http://host/file");
        // Equal URIs get the same lock object until Remove drops it.
        object first = HTTPCacheFileLock.Acquire(uri);
        Assert.Same(first, HTTPCacheFileLock.Acquire(new Uri("http://host/file")));
        HTTPCacheFileLock.Remove(uri);
        Assert.NotSame(first, HTTPCacheFileLock.Acquire(uri));
    }
}
