using Microsoft.AspNetCore.Mvc;

namespace Store.Framework.Base;

// [ApiController] makes complex action parameters bind from the JSON body.
[ApiController]
public abstract class AppControllerBase : ControllerBase
{
}
