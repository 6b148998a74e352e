/*
 * Checks the DataAnnotations rules on ValidData through Validator. Good builds a request that
 * passes, and each case changes one property so that only that rule's message comes back.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using ResponseModel.APIModel;
using Xunit;

public class ValidDataTests
{
    private static List<string> Errors(ValidData data)
    {
        var results = new List<ValidationResult>();
        // Setting validateAllProperties to true makes the validator run the attribute rules beyond
        // Required.
        Validator.TryValidateObject(data, new ValidationContext(data), results, validateAllProperties: true);
        return results.Select(r => r.ErrorMessage).ToList();
    }

    private static ValidData Good() => new ValidData
    {
        NoticeNumber = "02/4021/0123",
        StrIdNumber = "8001015009087",
        StrIdType = "2",
        Name = "Thabo",
        Surname = "van der Merwe",
        Id = "guest",
        IncludeImage = "false"
    };

    [Fact]
    public void GoodRequestPasses()
    {
        Assert.Empty(Errors(Good()));
    }

    /// <summary>
    /// Each value breaks one rule: wrong separators, too short, an invalid ID number, a digit in a
    /// name, an Id that is neither numeric nor guest, or a type longer than two characters.
    /// </summary>
    [Theory]
    [InlineData("NoticeNumber", "02-4021", "NoticeNumber is not in the correct format")]
    [InlineData("NoticeNumber", "02", "NoticeNumber is too short")]
    [InlineData("StrIdNumber", "8013015009087", "Invalid RSA ID Format")]
    [InlineData("Name", "Thabo2", "Name should only contain letters")]
    [InlineData("Id", "guests", "Id must be numeric or Guest")]
    [InlineData("StrIdType", "123", "Maximum IdType length is 2")]
    public void BadFieldFailsWithItsMessage(string property, string value, string message)
    {
        var data = Good();
        // Reflection sets the property by its name, so a misspelt name in the data throws here
        // instead of testing a rule.
        typeof(ValidData).GetProperty(property).SetValue(data, value);

        Assert.Equal(new[] { message }, Errors(data));
    }
}
