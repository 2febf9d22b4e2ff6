# Builds the library, the stand-in of the Symbian host, the tests and the example.
# Programs run with the stand-in on the library path and a large first GC generation
# (see README: the host writes task fields when a request completes).
RUN = LD_LIBRARY_PATH=$(CURDIR)/stubs/symbian DOTNET_GCgen0size=0x20000000

.PHONY: build stubs test example

build:
	dotnet build Program.csproj

stubs:
	$(MAKE) -C stubs/symbian

# The tests trust their own certificate (tests/data) through SSL_CERT_FILE, which is set only
# once the packages are restored. A test that hangs ends the run after five minutes.
test: stubs
	dotnet build tests/Program.Tests.csproj
	$(RUN) SSL_CERT_FILE=$(CURDIR)/tests/data/localhost.crt dotnet test --no-build --blame-hang-timeout 5min --blame-hang-dump-type none tests/Program.Tests.csproj

example: stubs
	$(RUN) dotnet run --project example/Example.csproj -- $(ARGS)
