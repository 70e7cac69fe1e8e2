// Stand-in for the backend API that the login module talks to: sliding captcha, login, user info, agencies.
// Users and agencies come from data.json beside it. Listens on http://localhost:5080 unless --urls says otherwise.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;

DalviTra.Stubs.ApiServer.Create(args).Run();

namespace DalviTra.Stubs
{
    public record Agency(int id, string name, string cd_key);

    public record User(int user_id, string account, string password, string net_pad_code, int[] agencies);

    public record Data(Agency[] agencies, User[] users);

    public record CaptchaCheck(string captcha_token, int x);

    public record LoginBody(string username, string password, int x, string captcha_token);

    public record CdKeyBody(string cd_key);

    /// <summary>
    /// 滑块谜题：位置，以及是否已通过验证
    /// </summary>
    public class Puzzle
    {
        public int X;
        public int Y;
        public bool Passed;
    }

    public static class ApiServer
    {
        public const int Width = 300;
        public const int Height = 150;
        public const int Piece = 50;

        public static WebApplication Create(string[] args)
        {
            WebApplicationBuilder builder = WebApplication.CreateBuilder(args);
            if (builder.Configuration["urls"] == null)
                builder.WebHost.UseUrls("http://localhost:5080");
            WebApplication app = builder.Build();

            Data data = JsonSerializer.Deserialize<Data>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data.json")));
            ConcurrentDictionary<string, Puzzle> puzzles = new ConcurrentDictionary<string, Puzzle>();
            ConcurrentDictionary<string, User> sessions = new ConcurrentDictionary<string, User>();

            app.MapPost("/captcha/get", () =>
            {
                Puzzle puzzle = new Puzzle { X = Random.Shared.Next(Piece, Width - Piece), Y = Random.Shared.Next(0, Height - Piece) };
                string token = Guid.NewGuid().ToString("N");
                puzzles[token] = puzzle;
                int seed = Random.Shared.Next(0x1000000);
                Func<int, int, int> background = (x, y) => (seed + x * 0x000301 + y * 0x020003 + ((x / 10 + y / 10) % 2) * 0x202020) & 0xFFFFFF;
                bool InHole(int x, int y) => x >= puzzle.X && x < puzzle.X + Piece && y >= puzzle.Y && y < puzzle.Y + Piece;
                return Ok(new
                {
                    target_image = Bitmap(Piece, Piece, (x, y) => background(puzzle.X + x, puzzle.Y + y)),
                    ori_image = Bitmap(Width, Height, (x, y) => InHole(x, y) ? (background(x, y) >> 2) & 0x3F3F3F : background(x, y)),
                    captcha_token = token,
                    xwidth = puzzle.X,
                    yheight = puzzle.Y
                });
            });

            app.MapPost("/captcha/check", (CaptchaCheck body) =>
            {
                if (body.captcha_token == null || !puzzles.TryGetValue(body.captcha_token, out Puzzle puzzle) || Math.Abs(body.x - puzzle.X) > 5)
                {
                    puzzles.TryRemove(body.captcha_token ?? "", out _);
                    return Fail(1, "验证失败");
                }
                puzzle.Passed = true;
                return Ok(true);
            });

            app.MapPost("/user/login", (LoginBody body) =>
            {
                if (body.captcha_token == null || !puzzles.TryRemove(body.captcha_token, out Puzzle puzzle) || !puzzle.Passed || Math.Abs(body.x - puzzle.X) > 5)
                    return Fail(1, "请先完成滑块验证");
                User user = data.users.FirstOrDefault(u => u.account == body.username);
                if (user == null)
                    return Fail(2, "账户未注册");
                if (user.password != body.password)
                    return Fail(3, "用户名密码错误");
                string token = Guid.NewGuid().ToString("N");
                sessions[token] = user;
                return Ok(new { token, user.user_id });
            });

            app.MapPost("/user/info", (HttpRequest request) =>
            {
                if (!sessions.TryGetValue(request.Headers["token"].ToString(), out User user))
                    return Fail(4, "登录已失效");
                return Ok(new { user.user_id, user.account, user.net_pad_code });
            });

            app.MapPost("/user/agencies", (HttpRequest request) =>
            {
                if (!sessions.TryGetValue(request.Headers["token"].ToString(), out User user))
                    return Fail(4, "登录已失效");
                return Ok(data.agencies.Where(a => user.agencies.Contains(a.id)).Select(a => new { a.id, a.name }));
            });

            app.MapPost("/agency/cdkey", (CdKeyBody body) =>
            {
                Agency agency = data.agencies.FirstOrDefault(a => a.cd_key == body.cd_key);
                return Ok(agency == null ? null : new { agency.id, agency.name });
            });
            return app;
        }

        private static object Ok(object data) => new { code = 0, msg = "", data };

        private static object Fail(int code, string msg) => new { code, msg, data = (object)null };

        /// <summary>
        /// 24 位 BMP 图片的 Base64，pixel 返回 0xRRGGBB
        /// </summary>
        private static string Bitmap(int width, int height, Func<int, int, int> pixel)
        {
            int stride = (width * 3 + 3) / 4 * 4;
            MemoryStream stream = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(stream);
            writer.Write((byte)'B');
            writer.Write((byte)'M');
            writer.Write(54 + stride * height);
            writer.Write(0);
            writer.Write(54);
            writer.Write(40);
            writer.Write(width);
            writer.Write(height);
            writer.Write((short)1);
            writer.Write((short)24);
            writer.Write(0);
            writer.Write(stride * height);
            writer.Write(3780);
            writer.Write(3780);
            writer.Write(0L);
            for (int y = height - 1; y >= 0; y--)
            {
                for (int x = 0; x < width; x++)
                {
                    int color = pixel(x, y);
                    writer.Write((byte)color);
                    writer.Write((byte)(color >> 8));
                    writer.Write((byte)(color >> 16));
                }
                writer.Write(new byte[stride - width * 3]);
            }
            writer.Flush();
            return Convert.ToBase64String(stream.ToArray());
        }
    }
}
