/*
 * Starts the MVC site over a SQLite database, building the schema and seed rows before any request
 * is served, with MaterialInward's Index as the default page.
 */
using AppOne.Data;
using Microsoft.EntityFrameworkCore;

var builder = WebApplication.CreateBuilder(args);

builder.Services.AddControllersWithViews();
builder.Services.AddDbContext<ApplicationDbContext>(options =>
    options.UseSqlite(builder.Configuration.GetConnectionString("DefaultConnection")));

var app = builder.Build();

using (var scope = app.Services.CreateScope())
{
    // EnsureCreated builds tables only when the database doesn't exist yet; it never alters an
    // existing schema.
    scope.ServiceProvider.GetRequiredService<ApplicationDbContext>().Database.EnsureCreated();
}

app.MapControllerRoute("default", "{controller=MaterialInward}/{action=Index}/{id?}");

app.Run();
