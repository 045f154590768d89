using MES接口;
using Xunit;

namespace MES接口.Tests
{
    public class StationTests
    {
        [Fact]
        public void CheckUserLogin_takes_the_right_password_only()
        {
            Db.Line("LG");
            string error;
            Assert.True(LogicHandler.CheckUserLogin("LGE", "pw", out error));
            Assert.Equal("", error);
            Assert.False(LogicHandler.CheckUserLogin("LGE", "wrong", out error));
            Assert.Equal("用户名密码不正确!", error);
        }
    }
}
