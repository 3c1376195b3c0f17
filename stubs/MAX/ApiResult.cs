// Stand-in for the MAX framework's API result types, which no package registry serves.

namespace MAX.Framework.Dtos;

public class ApiResult
{
    public bool Success { get; set; }

    public static ApiResult Ok()
    {
        return new ApiResult { Success = true };
    }
}

// Stands alone rather than deriving from ApiResult, so that a plain ApiResult can be cast to it.
public class ApiResult<T>
{
    public bool Success { get; set; }

    public T Data { get; set; }

    public static explicit operator ApiResult<T>(ApiResult result)
    {
        return new ApiResult<T> { Success = result.Success };
    }
}
