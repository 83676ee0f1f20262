/*
 * Serves account endpoints for login, for granting menu paths, and for keeping a blocklist of app
 * menu paths. The two private helpers shape login results and exceptions into JSON. Each endpoint
 * that changes data uses the same gate: it reads the current JWT, replies 401 if the JWT is absent
 * or its user has no MES account, replies 403 unless the user is exactly "mesadmin", and only then
 * calls Service. The blocklist add and delete endpoints end by returning ListAppMenuBlocked, and
 * their POST forms forward a path field to the GET forms.
 */
using System;
using NLog;
using One;
using One.MesAuth;
using One.MesReport;
using One.MesReport.Account;
using Warehouse.DAL.Report.BaseDal;
using Apewer;
using Apewer.Source;
using Apewer.AspNetBridge;


namespace Warehouse.WebApi
{
    public partial class AccountController : BaseController
    {

        /// <summary>
        /// Builds the successful login reply from LoginSuccess; code is "ok" and version is a fixed
        /// literal sent with every success.
        /// </summary>
        private IHttpActionResult Success(LoginSuccess result) {
            return Json(new {
                code = "ok",
                user = result.Nick,
                jwt = result.Jwt,
                allowMenuConfig = result.AllowMenuConfig,
                menuPaths = result.MenuPaths,
                message = "success",
                version = "4291d7da9005377ec9aec4a71ea837f"
            });
        }
        /// <summary>
        /// Reports a failure with the exception's short type name; message and errormessage both
        /// carry ex.Message, so clients reading either field see the same text.
        /// </summary>
        private IHttpActionResult Fail(Exception ex) {
            return Json(new {
                code = "exception",
                exception = ex.GetType().Name,
                message = ex.Message,
                status = "fail",
                errormessage = ex.Message
            });
        }



        [HttpPost]
        [Route("api/Account/Login")]
        public IHttpActionResult Login(dynamic para)
        {
            // Pulls text from the body's username and password members and forwards it to the
            // Login overload that takes two strings.
            return Login(Extensions.GetText(para.username), Extensions.GetText(para.password));
        }


        [HttpPost]
        [Route("api/account/grantVueMenus")]
        public IHttpActionResult GrantVueMenus(GrantVueMenusRequest request) {
            // 检查权限。
            var jwt = CurrentJwt();
            if (!jwt) {
                return Fail("401", "未登录");
            }
            using (var service = new Service()) {
                var mesUser = service.GetMesUser(jwt.User);
                if (mesUser == null) {
                    return Fail("401", "当前账号无效。");
                }
                // The MES account lookup runs before this name check, so an unknown user gets 401
                // rather than 403.
                if (jwt.User != "mesadmin") {
                    return Fail("403", "拒绝访问。");
                }
                // Grants the requested paths first, then reads the paths usable by the caller's
                // own MES username, so the reply already includes the grant.
                service.GrantMenuPath(request.Paths);
                var paths = service.UseableMenuPath(mesUser.username);
                return Json(new {
                    code = "ok",
                    paths = paths,
                });
            }
        }




        private readonly NLog.ILogger _logger = NLog.LogManager.GetCurrentClassLogger();
        private readonly UserDal _user = new UserDal();


        /// <summary>
        /// 系统看板菜单黑名单。
        /// </summary>
        [HttpGet]
        [HttpPost]
        [Route("api/account/listAppMenuBlocked")]
        public IHttpActionResult ListAppMenuBlocked() {
            // This endpoint has no login check, so the blocklist can be read over GET or POST
            // without a JWT.
            using (var service = new Service()) {
                var paths = service.ListAppMenuBlocked();
                return Json(new {
                    code = "ok",
                    data = new {
                        paths = paths,
                    },
                });
            }
        }

        /// <summary>
        /// 系统看板菜单黑名单。
        /// </summary>
        [HttpGet]
        [Route("api/account/addAppMenuBlocked")]
        public IHttpActionResult AddAppMenuBlocked(string path) {
            var jwt = CurrentJwt();
            if (!jwt) {
                return Fail("401", "未登录");
            }
            using (var service = new Service()) {
                var mesUser = service.GetMesUser(jwt.User);
                if (mesUser == null) {
                    return Fail("401", "当前账号无效。");
                }
                if (jwt.User != "mesadmin") {
                    return Fail("403", "拒绝访问。");
                }
                // After adding, the reply is the full blocklist from ListAppMenuBlocked, which
                // opens its own Service while this one is still open.
                service.AddAppMenuBlocked(path);
                return ListAppMenuBlocked();
            }
        }

        /// <summary>
        /// 系统看板菜单黑名单。
        /// </summary>
        [HttpPost]
        [Route("api/account/addAppMenuBlocked")]
        public IHttpActionResult AddAppMenuBlock(dynamic args) {
            // Shares its route with the GET form; the path member is cast to string and handled by
            // AddAppMenuBlocked, so the same login and account checks apply.
            return AddAppMenuBlocked((string)args.path);
        }

        [HttpGet]
        [Route("api/account/deleteAppMenuBlocked")]
        public IHttpActionResult DeleteAppMenuBlock(string path) {
            var jwt = CurrentJwt();
            if (!jwt) {
                return Fail("401", "未登录");
            }
            using (var service = new Service()) {
                var mesUser = service.GetMesUser(jwt.User);
                if (mesUser == null) {
                    return Fail("401", "当前账号无效。");
                }
                if (jwt.User != "mesadmin") {
                    return Fail("403", "拒绝访问。");
                }
                // Mirrors the add endpoint: it deletes the path, then returns the refreshed
                // blocklist.
                service.DeleteAppMenuBlocked(path);
                return ListAppMenuBlocked();
            }
        }

        [HttpPost]
        [Route("api/account/deleteAppMenuBlocked")]
        public IHttpActionResult DeleteAppMenuBlock(dynamic args) {
            return DeleteAppMenuBlock((string)args.path);
        }

    }

}
